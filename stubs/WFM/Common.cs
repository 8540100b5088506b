// Stand-in for the workflow framework's process definitions (WFM.Common): the process base class,
// stage definitions and the process view the tree is built from.
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Common.Definitions.Process
{
    /// <summary>
    /// Names a process; the engine starts it by this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProcessAttribute : Attribute
    {
        public string Name { get; }

        public ProcessAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// What one stage gave back: its result JSON, or its error.
    /// </summary>
    public class StageResult
    {
        public JToken Result { get; set; }
        public SALError Error { get; set; }
    }

    /// <summary>
    /// The end of a process: success with its data, or failure with its error.
    /// </summary>
    public class ProcessOutcome
    {
        public bool Success { get; set; }
        public JToken Data { get; set; }
        public SALError Error { get; set; }
    }

    public interface IProcessScript
    {
        JObject GetContext();
        JObject GetSession();
        void Clear();
        void SetResult(StageResult result);
        void SetContext(JObject context);
        void SetSession(JObject session);
    }

    public abstract class BaseTypedProcess<TInit, TContext, TResult> : IProcessScript
        where TContext : new()
    {
        public abstract string Layer { get; }
        public TInit InitObject { get; }
        public TContext Context { get; set; } = new TContext();
        public JObject Session { get; set; }
        /// <summary>
        /// The result JSON of the last stage.
        /// </summary>
        public JToken Result { get; set; }
        public SALError Error { get; set; }

        protected BaseTypedProcess(JToken initObject, JObject session)
        {
            InitObject = (initObject ?? new JObject()).ToObject<TInit>();
            Session = session ?? new JObject();
        }

        public ProcessOutcome SuccessResult(object data)
        {
            return new ProcessOutcome { Success = true, Data = data == null ? JValue.CreateNull() : JToken.FromObject(data) };
        }

        public ProcessOutcome FailedResult(SALError error)
        {
            return new ProcessOutcome { Success = false, Error = error };
        }

        public JObject GetContext() => JObject.FromObject(Context);
        public JObject GetSession() => Session;
        public void Clear()
        {
            Result = null;
            Error = null;
        }
        public void SetResult(StageResult result)
        {
            Result = result.Result;
            if (result.Error != null) Error = result.Error;
        }
        public void SetContext(JObject context) => Context = context.ToObject<TContext>();
        public void SetSession(JObject session) => Session = session;
    }
}

namespace WFM.Common.Definitions.Stages.Definitions
{
    public abstract class BaseDefinition
    {
        public string Name { get; }
        public Func<Func<BaseDefinition>> GetNextStage { get; set; }
        public Func<Task<Func<BaseDefinition>>> GetNextStageAsync { get; set; }
        public Func<Func<BaseDefinition>> GetNextErrorStage { get; set; }

        protected BaseDefinition(string name)
        {
            Name = name;
        }
    }

    public class StartDefinition(string name) : BaseDefinition(name);

    public class TransformDefinition(string name) : BaseDefinition(name);

    public class EndDefinition(string name) : BaseDefinition(name)
    {
        public Func<BaseDefinition, object> GetData { get; set; }
    }

    /// <summary>
    /// What a CRUD stage's GetData may change before the call.
    /// </summary>
    public class CRUDData
    {
        public string Model { get; set; }
        public string Action { get; set; }
        public bool NullHandling { get; set; }
    }

    public class CRUDDefinition(string name, string model = null, string action = null) : BaseDefinition(name)
    {
        public string Model { get; } = model;
        public string Action { get; } = action;
        public Func<CRUDData, object> GetData { get; set; }
    }

    public class CommandDefinition(string name, string commandName) : BaseDefinition(name)
    {
        public string CommandName { get; } = commandName;
        public Func<BaseDefinition, object> GetData { get; set; }
    }

    public class SubDefinition(string name, Type processType) : BaseDefinition(name)
    {
        public Type ProcessType { get; } = processType;
        public Func<BaseDefinition, object> GetData { get; set; }
    }
}

namespace WFM.Common.Models
{
    public class ProcessView
    {
        public string Name { get; set; }
        public string Action { get; set; }
        public bool Front { get; set; }
        public bool Back { get; set; }
        public bool Permission { get; set; }
    }
}
