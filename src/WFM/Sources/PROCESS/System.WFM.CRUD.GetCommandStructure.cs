/*
 * Runs a staged workflow that fetches one CRUD model's configuration and returns it typed. Start
 * hands control to GetCRUDConfig, which calls Get on CRUDModel with the model name from InitObject
 * and the action "Config". Its next-stage callback deserializes Result into ModelConfig and stores
 * it on Context. PrepareData passes straight on to Success, which returns Context.Config. The
 * explicit IProcessScript members forward to the base class.
 */
using System;
using CRUD.Core.Settings;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS;

public class SystemWFMCRUDGetCommandStructureInitObject
{
    public string Model {get;set;}
    public string Action {get;set;}
}

public class SystemWFMCRUDGetCommandStructureContext
{
    public ModelConfig Config {get;set;}
}

public class SystemWFMCRUDGetCommandStructureProcessResult
{}

[WFM.Common.Definitions.Process.Process("System.WFM.CRUD.GetCommandStructure")]
public class SystemWFMCRUDGetCommandStructure : BaseTypedProcess<SystemWFMCRUDGetCommandStructureInitObject, SystemWFMCRUDGetCommandStructureContext, SystemWFMCRUDGetCommandStructureProcessResult>, WFM.Common.Definitions.Process.IProcessScript
{
    public SystemWFMCRUDGetCommandStructure(JToken initObject, JObject session) : base(initObject, session)
    {

    }
    public override string Layer => "system";
    public StartDefinition Start()
    {
        var stage = new StartDefinition("Start");
        // The lambda returns the GetCRUDConfig method itself, not its result, so the next stage is
        // picked by reference.
        stage.GetNextStage = () => GetCRUDConfig;
        
        return stage;
    }
    public EndDefinition Failed()
    {
        var stage = new EndDefinition("Failed");
        // Whatever Error holds when this stage runs is wrapped into the failed result.
        stage.GetData = stage => FailedResult(Error);
        
        return stage;
    }
    public EndDefinition Success()
    {
        var stage = new EndDefinition("Success");
        stage.GetData = stage => SuccessResult(new {Config = Context.Config});
        
        return stage;
    }

    public CRUDDefinition GetCRUDConfig()
    {
        var stage = new CRUDDefinition("Получаем конфиг модели CRUD","CRUDModel","Get");
        // The callback sets the stage's Model and Action before returning, and returns an empty
        // object as its data.
        stage.GetData = stage => 
        {
            stage.Model = InitObject.Model;
            stage.Action = "Config";
            
            return new {};
        };

        stage.GetNextStage = () =>
        {
            // Result holds this CRUD call's output. Success later reads Context.Config, so it must
            // be filled here first.
            Context.Config = Result.ToObject<ModelConfig>();
            return PrepareData;
        };
        
        return stage;
    }

    /// <summary>
    /// The stage has no data callback and always moves on to Success.
    /// </summary>
    public TransformDefinition PrepareData()
    {
        var stage = new TransformDefinition("Подготавливаем данные");
        
        stage.GetNextStage = () => Success;
        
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
