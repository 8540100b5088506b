/*
 * Looks up a CRUD model's stored definition by name and returns it as raw JSON. Start moves to
 * CRUDConfig, which runs QueryFilter on CRUDModel with an And filter. That filter holds one string
 * condition, Name Equal InitObject.Model. The next-stage callback keeps the first entry of
 * Result's Models in Context.Config, and Success returns that object. Unlike the typed
 * command-structure process, the config here stays an untyped JObject.
 */
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS;

public class SystemWFMCRUDGetPropertiesInitObject
{
    public string Model {get;set;}
}

public class SystemWFMCRUDGetPropertiesContext
{
    /// <summary>
    /// Kept as raw JSON, so every field returned by the query reaches the caller unchanged.
    /// </summary>
    public JObject Config { get; set; }
}

public class SystemWFMCRUDGetPropertiesProcessResult
{}

[WFM.Common.Definitions.Process.Process("System.WFM.CRUD.GetProperties")]
public class SystemWFMCRUDGetProperties : BaseTypedProcess<SystemWFMCRUDGetPropertiesInitObject, SystemWFMCRUDGetPropertiesContext, SystemWFMCRUDGetPropertiesProcessResult>, WFM.Common.Definitions.Process.IProcessScript
{
    public SystemWFMCRUDGetProperties(JToken initObject, JObject session) : base(initObject, session)
    {

    }
    public override string Layer => "system";
    public StartDefinition Start()
    {
        var stage = new StartDefinition("Start");
        stage.GetNextStage = () => CRUDConfig;
        
        return stage;
    }
    public EndDefinition Failed()
    {
        var stage = new EndDefinition("Failed");
        stage.GetData = stage => FailedResult(Error);
        
        return stage;
    }
    public EndDefinition Success()
    {
        var stage = new EndDefinition("Success");
        stage.GetData = stage => SuccessResult(new {Config = Context.Config});
        
        return stage;
    }

    public CRUDDefinition CRUDConfig()
    {
        var stage = new CRUDDefinition("CRUDConfig","CRUDModel","QueryFilter");
        // The filter matches on exact name equality only, so a model whose name differs only in
        // spelling or case is not assumed to match.
        stage.GetData = stage => new
        {
            filter = QB.Filter("And",QB.Condition("string","Name","Equal",InitObject.Model))
        };

        stage.GetNextStage = () =>
        {
            // Only the first match is kept. If Models is empty, First is null and Config becomes
            // null. If Models is absent, indexing First throws.
            Context.Config = (JObject)Result["Models"].First;
            return Success;
        };
        
        return stage;
    }
    /// <summary>
    /// Each explicit interface member only calls the same-named base method.
    /// </summary>
    JObject IProcessScript.GetContext() {
        return this.GetContext();
    }
    JObject IProcessScript.GetSession() {
        return this.GetSession();
    }
    void IProcessScript.Clear() {
        this.Clear();
    }
    void IProcessScript.SetResult(WFM.Common.Definitions.Process.StageResult result) {
        this.SetResult(result);
    }
    void IProcessScript.SetContext(JObject context) {
        this.SetContext(context);
    }
    void IProcessScript.SetSession(JObject session) {
        this.SetSession(session);
    }
}
