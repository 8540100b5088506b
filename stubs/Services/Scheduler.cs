// Stand-in for the scheduler service's job API: jobs kept in memory for the program's lifetime. The
// scheduler's own tables (crud_job, crud_run, crud_attempt) are not written by it.
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace Platform
{
    [Command("Scheduler.Job.Query")]
    [Command("Scheduler.Job.Create")]
    [Command("Scheduler.Job.Update")]
    public class SchedulerService : IRawCommandHandler
    {
        private readonly List<JObject> _jobs = [];
        private long _lastId;

        /// <summary>
        /// Query finds jobs by Group and Name (at most Take); Create stores a job under a new JobId;
        /// Update replaces the job with the given JobId.
        /// </summary>
        public Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            lock (_jobs)
            {
                switch (commandName)
                {
                    case "Scheduler.Job.Query":
                        var items = _jobs.Where(j => (command["Group"] == null || JToken.DeepEquals(j["Group"], command["Group"])) && (command["Name"] == null || JToken.DeepEquals(j["Name"], command["Name"])))
                            .Take(command.Value<int?>("Take") ?? int.MaxValue).Select(j => j.DeepClone());
                        return Task.FromResult(new JObject { ["Items"] = new JArray(items) });
                    case "Scheduler.Job.Create":
                        var job = (JObject)command.DeepClone();
                        job["JobId"] = ++_lastId;
                        _jobs.Add(job);
                        return Task.FromResult(new JObject { ["JobId"] = _lastId });
                    default:
                        var index = _jobs.FindIndex(j => JToken.DeepEquals(j["JobId"], command["JobId"]));
                        if (index < 0)
                            throw new SALCommandException("JobNotFound", $"Задание {command["JobId"]} не найдено");
                        _jobs[index] = (JObject)command.DeepClone();
                        return Task.FromResult(new JObject { ["JobId"] = command["JobId"] });
                }
            }
        }
    }
}
