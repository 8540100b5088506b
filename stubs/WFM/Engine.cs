// Stand-in for the workflow engine and the command bus: finds processes and command handlers by
// name, runs a process stage by stage, and hands commands to their handlers.
using Autofac;
using CRUD.Core.Definitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SAL.Abstractions;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Engine
{
    /// <summary>
    /// Runs a command by name through the handler registered under it.
    /// </summary>
    public class CommandBus(ILifetimeScope scope)
    {
        /// <summary>
        /// Every [Command] handler type of the program, by command name.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, Type> Handlers = typeof(CommandBus).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(IRawCommandHandler).IsAssignableFrom(t))
            .SelectMany(t => t.GetCustomAttributes(typeof(CommandAttribute), false).Cast<CommandAttribute>().Select(a => (a.Name, t)))
            .ToDictionary(x => x.Name, x => x.t);

        public Task<JObject> ExecuteAsync(string commandName, JObject command)
        {
            if (!scope.TryResolveKeyed(commandName, typeof(IRawCommandHandler), out var handler))
                throw new SALCommandException("CommandNotFound", $"Команда '{commandName}' не найдена");
            return ((IRawCommandHandler)handler).Handle(commandName, command ?? new JObject(), new SALContext());
        }
    }

    /// <summary>
    /// Runs processes: Start, then each stage's call and its next stage, until an End stage.
    /// </summary>
    public class ProcessEngine(ILifetimeScope scope)
    {
        /// <summary>
        /// Every [Process] type of the program, by process name.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, Type> Processes = typeof(ProcessEngine).Assembly.GetTypes()
            .Select(t => (t, a: (ProcessAttribute)Attribute.GetCustomAttribute(t, typeof(ProcessAttribute))))
            .Where(x => x.a != null)
            .ToDictionary(x => x.a.Name, x => x.t);

        /// <summary>
        /// Payload property names get an upper-case first letter; JObject and JArray values stay as
        /// they are.
        /// </summary>
        private class PayloadNames : DefaultContractResolver
        {
            protected override string ResolvePropertyName(string name) => name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name[1..];
        }

        private static JObject Payload(object data, bool nullHandling)
        {
            if (data is JObject json) return json;
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new PayloadNames(),
                NullValueHandling = nullHandling ? NullValueHandling.Include : NullValueHandling.Ignore
            });
            return data == null ? new JObject() : JObject.FromObject(data, serializer);
        }

        public Task<ProcessOutcome> RunAsync(string processName, JToken data, JObject session)
        {
            if (!Processes.TryGetValue(processName, out var type))
                throw new SALCommandException("ProcessNotFound", $"Процесс '{processName}' не найден");
            return RunAsync(type, data, session);
        }

        public async Task<ProcessOutcome> RunAsync(Type type, JToken data, JObject session)
        {
            try
            {
                var process = (IProcessScript)Activator.CreateInstance(type, data, session);
                var stage = (BaseDefinition)type.GetMethod("Start").Invoke(process, null);
                while (stage is not EndDefinition)
                {
                    if (stage is CRUDDefinition or CommandDefinition or SubDefinition)
                    {
                        JToken result;
                        var call = Call(stage);
                        try
                        {
                            result = await call();
                        }
                        catch (Exception ex)
                        {
                            var error = ex is SALCommandException sal ? SALError.Create(sal.Code, sal.Message) : SALError.Create("StageFailed", ex.Message);
                            process.SetResult(new StageResult { Error = error });
                            if (stage.GetNextErrorStage == null)
                                return new ProcessOutcome { Success = false, Error = error };
                            stage = stage.GetNextErrorStage()();
                            continue;
                        }
                        process.SetResult(new StageResult { Result = result });
                    }
                    stage = stage.GetNextStageAsync != null ? (await stage.GetNextStageAsync())() : stage.GetNextStage()();
                }
                return (ProcessOutcome)((EndDefinition)stage).GetData(stage);
            }
            catch (Exception ex)
            {
                var inner = ex is System.Reflection.TargetInvocationException { InnerException: not null } tie ? tie.InnerException : ex;
                return new ProcessOutcome { Success = false, Error = SALError.Create("ProcessFailed", inner.Message) };
            }
        }

        /// <summary>
        /// Builds the stage's payload (its own code, outside the error path) and returns the call.
        /// </summary>
        private Func<Task<JToken>> Call(BaseDefinition stage)
        {
            switch (stage)
            {
                case CRUDDefinition crud:
                {
                    var target = new CRUDData { Model = crud.Model, Action = crud.Action };
                    var payload = crud.GetData?.Invoke(target);
                    var json = Payload(payload, target.NullHandling);
                    return async () => await (scope.Resolve<ICRUDServiceManager>().GetService(target.Model)
                        ?? throw new SALCommandException("ModelNotLoaded", $"CRUD-модель '{target.Model}' не загружена в рантайме"))
                        .ExecuteAsync(target.Action, json);
                }
                case CommandDefinition command:
                {
                    var json = Payload(command.GetData?.Invoke(command), false);
                    return async () => await scope.Resolve<CommandBus>().ExecuteAsync(command.CommandName, json);
                }
                default:
                {
                    var sub = (SubDefinition)stage;
                    var json = Payload(sub.GetData?.Invoke(sub), false);
                    return async () =>
                    {
                        var outcome = await RunAsync(sub.ProcessType, json, new JObject());
                        return outcome.Success ? outcome.Data : throw new SALCommandException(outcome.Error.Code, outcome.Error.Message);
                    };
                }
            }
        }
    }
}
