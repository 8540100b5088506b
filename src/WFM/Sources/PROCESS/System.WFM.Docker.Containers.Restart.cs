/*
 * Restarts one named container and reports success. Start goes to RestartContainer. Its async
 * next-stage callback awaits the helper's RestartContainer with the container name, a fixed
 * endpoint and token, and two further fixed arguments. Only after that await completes does
 * control move to Success, which returns an empty payload. No context is kept, since the context
 * type has no members.
 */
using System;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS;

public class SystemWFMDockerContainersRestartInitObject
{
    /// <summary>
    /// An instance built without setting ContainerName keeps this fixed name.
    /// </summary>
    public string ContainerName { get; set; } = "sample-front_process_handlers-1";
}

public class SystemWFMDockerContainersRestartContext
{}

public class SystemWFMDockerContainersRestartProcessResult
{}

[WFM.Common.Definitions.Process.Process("System.WFM.Docker.Containers.Restart")]
public class SystemWFMDockerContainersRestart : BaseTypedProcess<SystemWFMDockerContainersRestartInitObject, SystemWFMDockerContainersRestartContext, SystemWFMDockerContainersRestartProcessResult>, WFM.Common.Definitions.Process.IProcessScript
{
    public SystemWFMDockerContainersRestart(JToken initObject, JObject session) : base(initObject, session)
    {

    }
    public override string Layer => "system";
    public StartDefinition Start()
    {
        var stage = new StartDefinition("Start");
        stage.GetNextStage = () => RestartContainer;
        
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
        // Nothing from the restart call is passed back, only an empty object.
        stage.GetData = stage => SuccessResult(new {});
        
        return stage;
    }

    public TransformDefinition RestartContainer()
    {
        var stage = new TransformDefinition("Перезапускаем FPH");
        
        // GetNextStageAsync is used so the restart can be awaited. If the helper throws, Success
        // is never returned.
        stage.GetNextStageAsync = async () => {
            await PortainerHelper.RestartContainer(InitObject.ContainerName, "https://portainer.example", "<PORTAINER_API_TOKEN>", 10, true);
            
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
