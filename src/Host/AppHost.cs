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
using Platform;
using ProcessHandler.Core.Implementations.Front;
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

            var manager = new CRUDServiceManager();
            var models = new List<ModelConfig>();
            void Model(ModelConfig config, Func<string, ICRUDCommandExecutor> executor)
            {
                models.Add(config);
                manager.Register(config.Name, executor((string)settings["ConnectionStrings"][config.Database ?? "default"]));
            }
            Model(BenchRecordConfig.Value, c => new BenchRecordCRUDCommandExecutor(new BenchRecordRepository(c)));
            Model(CmdTesterCaseConfig.Value, c => new CmdTesterCaseCRUDCommandExecutor(new CmdTesterCaseRepository(c)));
            Model(EnvironmentValueConfig.Value, c => new EnvironmentValueCRUDCommandExecutor(new EnvironmentValueRepository(c)));
            Model(MailLogConfig.Value, c => new MailLogCRUDCommandExecutor(new MailLogRepository(c)));
            Model(MailTemplateConfig.Value, c => new MailTemplateCRUDCommandExecutor(new MailTemplateRepository(c)));
            Model(ObneniaItemConfig.Value, c => new ObneniaItemCRUDCommandExecutor(new ObneniaItemRepository(c)));
            Model(SchedulerAttemptConfig.Value, c => new SchedulerAttemptCRUDCommandExecutor(new SchedulerAttemptRepository(c)));
            Model(SchedulerJobConfig.Value, c => new SchedulerJobCRUDCommandExecutor(new SchedulerJobRepository(c)));
            Model(SchedulerRunConfig.Value, c => new SchedulerRunCRUDCommandExecutor(new SchedulerRunRepository(c)));

            var builder = new ContainerBuilder();
            builder.RegisterInstance(manager).As<ICRUDServiceManager>();
            builder.RegisterType<CommandBus>().SingleInstance();
            builder.RegisterType<ProcessEngine>().SingleInstance();
            // One instance per handler class, so a stand-in service keeps its state for the
            // program's lifetime under each of its command names.
            foreach (var type in CommandBus.Handlers.Values.Distinct())
            {
                var registration = builder.RegisterType(type).AsSelf().SingleInstance();
                foreach (var name in CommandBus.Handlers.Where(h => h.Value == type).Select(h => h.Key))
                    registration.Keyed<IRawCommandHandler>(name);
            }
            var container = builder.Build();
            // The platform registries the processes read: front commands, models, artifacts.
            Registries.Load(manager, CommandBus.Handlers.Values.Where(typeof(BaseFrontHandlerExecute).IsAssignableFrom).Select(t => ((BaseFrontHandlerExecute)container.Resolve(t)).Config), models);
            return new AppHost(container);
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
