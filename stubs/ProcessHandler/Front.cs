// Stand-in for the front process handler framework (ProcessHandler.Core): a front command that checks
// its input fields and runs its process through the engine.
using Autofac;
using Newtonsoft.Json.Linq;
using ProcessHandler.Core.Settings;
using SAL.Abstractions;
using SAL.Schema;
using WFM.Engine;

namespace ProcessHandler.Core.Settings
{
    public class FrontProcessConfig
    {
        public string Method { get; set; }
        public string HandlerType { get; set; }
        public string ProcessName { get; set; }
        public bool SaveManual { get; set; }
        public bool SaveCompleted { get; set; }
        public PropertyConfig[] CommandDto { get; set; }
    }
}

namespace ProcessHandler.Core.Implementations.Front
{
    public abstract class BaseFrontHandlerExecute : IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ILifetimeScope _scope;

        public FrontProcessConfig Config { get; }

        protected BaseFrontHandlerExecute(ILifetimeScope scope, FrontProcessConfig config)
        {
            _scope = scope;
            Config = config;
        }

        /// <summary>
        /// A required input field missing or null is refused before any process starts; otherwise
        /// the process runs with the command as its init object.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            var errors = JsonCheck.Check(Config.CommandDto, command);
            if (errors.Count > 0)
                throw new SALCommandException("ValidationError", string.Join("; ", errors));

            var outcome = await _scope.Resolve<ProcessEngine>().RunAsync(Config.ProcessName, command, new JObject());
            if (!outcome.Success)
                throw new SALCommandException(outcome.Error.Code, outcome.Error.Message);
            return (JObject)outcome.Data;
        }

        public PropertyConfig[] GetCommandSchema(string commandName) => Config.CommandDto ?? [];

        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }
}
