// Stand-in for the observer's command validation: checks a saved case against the schema of the live
// handler that runs the command.
using Autofac;
using Newtonsoft.Json.Linq;
using ProcessHandler.Core.Implementations.Front;
using SAL.Abstractions;
using SAL.Schema;
using WFM.Engine;

namespace Platform
{
    [Command("Observer.Adapters.CommandValidate")]
    public class CommandValidateService(ILifetimeScope scope) : IRawCommandHandler
    {
        /// <summary>
        /// Front true looks only at front handlers, false only at the others, absent at both; an
        /// unknown command is an error.
        /// </summary>
        public Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            var name = (string)command["CommandName"];
            var front = command.Value<bool?>("Front");
            if (name == null || !CommandBus.Handlers.TryGetValue(name, out var type) || (front != null && front != typeof(BaseFrontHandlerExecute).IsAssignableFrom(type)))
                throw new SALCommandException("CommandNotFound", $"Команда '{name}' не найдена среди живых адаптеров");

            var schema = (scope.ResolveKeyed<IRawCommandHandler>(name) as ICommandSchemaProvider)?.GetCommandSchema(name);
            var errors = JsonCheck.Check(schema, command["Case"] as JObject ?? new JObject());
            return Task.FromResult(new JObject { ["Valid"] = errors.Count == 0, ["Errors"] = new JArray(errors), ["AdapterType"] = type.Name });
        }
    }
}
