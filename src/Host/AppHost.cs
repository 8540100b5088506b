using Autofac;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Settings;
using CRUD.Models.BenchRecord;
using CRUD.Models.CmdTesterCase;
using CRUD.Models.EnvironmentValue;
using CRUD.Models.MailLog;
using CRUD.Models.MailTemplate;
using CRUD.Models.ObneniaItem;
using CRUD.Models.SchedulerAttempt;
using CRUD.Models.SchedulerJob;
using CRUD.Models.SchedulerRun;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using WFM.Engine;

namespace Backend
{
    /// <summary>
    /// Builds the whole program: the container with every command handler by its command name, the
    /// CRUD service manager with the models, and the process engine. Main and the tests both run
    /// through it.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        public IContainer Container { get; }

        private AppHost(IContainer container)
        {
            Container = container;
        }

        /// <summary>
        /// Reads the connection strings, keyed by ModelConfig.Database ("default" when unset), from
        /// appsettings.json beside the program.
        /// </summary>
        public static AppHost Build(string settingsPath = null)
        {
            var settings = JObject.Parse(File.ReadAllText(settingsPath ?? Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            string Connection(ModelConfig config) => (string)settings["ConnectionStrings"][config.Database ?? "default"];

            var manager = new CRUDServiceManager();
            manager.Register("BenchRecord", new BenchRecordCRUDCommandExecutor(new BenchRecordRepository(Connection(BenchRecordConfig.Value))));
            manager.Register("CmdTesterCase", new CmdTesterCaseCRUDCommandExecutor(new CmdTesterCaseRepository(Connection(CmdTesterCaseConfig.Value))));
            manager.Register("EnvironmentValue", new EnvironmentValueCRUDCommandExecutor(new EnvironmentValueRepository(Connection(EnvironmentValueConfig.Value))));
            manager.Register("MailLog", new MailLogCRUDCommandExecutor(new MailLogRepository(Connection(MailLogConfig.Value))));
            manager.Register("MailTemplate", new MailTemplateCRUDCommandExecutor(new MailTemplateRepository(Connection(MailTemplateConfig.Value))));
            manager.Register("ObneniaItem", new ObneniaItemCRUDCommandExecutor(new ObneniaItemRepository(Connection(ObneniaItemConfig.Value))));
            manager.Register("SchedulerAttempt", new SchedulerAttemptCRUDCommandExecutor(new SchedulerAttemptRepository(Connection(SchedulerAttemptConfig.Value))));
            manager.Register("SchedulerJob", new SchedulerJobCRUDCommandExecutor(new SchedulerJobRepository(Connection(SchedulerJobConfig.Value))));
            manager.Register("SchedulerRun", new SchedulerRunCRUDCommandExecutor(new SchedulerRunRepository(Connection(SchedulerRunConfig.Value))));

            var builder = new ContainerBuilder();
            builder.RegisterInstance(manager).As<ICRUDServiceManager>();
            builder.RegisterType<CommandBus>().SingleInstance();
            builder.RegisterType<ProcessEngine>().SingleInstance();
            // One instance per handler class, so a stand-in service keeps its state for the
            // program's lifetime under each of its command names.
            foreach (var type in CommandBus.Handlers.Values.Distinct())
            {
                var registration = builder.RegisterType(type).SingleInstance();
                foreach (var name in CommandBus.Handlers.Where(h => h.Value == type).Select(h => h.Key))
                    registration.Keyed<IRawCommandHandler>(name);
            }
            return new AppHost(builder.Build());
        }

        public Task<JObject> CommandAsync(string commandName, JObject data)
        {
            return Container.Resolve<CommandBus>().ExecuteAsync(commandName, data);
        }

        /// <summary>
        /// Runs a process by name and gives its success data, or throws its error.
        /// </summary>
        public async Task<JToken> ProcessAsync(string processName, JObject data)
        {
            var outcome = await Container.Resolve<ProcessEngine>().RunAsync(processName, data ?? new JObject(), new JObject());
            return outcome.Success ? outcome.Data : throw new SALCommandException(outcome.Error.Code, outcome.Error.Message);
        }

        /// <summary>
        /// Answers one input line, {"command": name, "data": {...}} or {"process": name, "data": {...}},
        /// with {"result": ...} or {"error": {"code", "message"}}.
        /// </summary>
        public async Task<string> HandleLineAsync(string line)
        {
            JObject answer;
            try
            {
                var input = JObject.Parse(line);
                var data = input["data"] as JObject ?? new JObject();
                var result = input["command"] != null
                    ? await CommandAsync((string)input["command"], data)
                    : input["process"] != null
                        ? await ProcessAsync((string)input["process"], data)
                        : throw new SALCommandException("BadRequest", "Нужно поле command или process");
                answer = new JObject { ["result"] = result ?? JValue.CreateNull() };
            }
            catch (Exception ex)
            {
                var code = ex is SALCommandException sal ? sal.Code : ex is JsonException ? "BadRequest" : "InternalError";
                answer = new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = ex.Message } };
            }
            return answer.ToString(Formatting.None);
        }

        public void Dispose()
        {
            Container.Dispose();
        }
    }
}
