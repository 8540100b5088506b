/*
 * Reads all EnvironmentValue rows and all Artifact rows and returns them in one context object.
 * EnvGet stores the rows, then builds two groups from them: Contour as Identity and Protection as
 * Protection. ArtifactsGet stores the artifacts and the distinct Project names among them. Success
 * returns the whole Context as its data, so every field set on Context reaches the caller.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS;

/// <summary>
/// Collects what describes this contour: its environment values, the Contour and Protection
/// groups by name, and the artifacts with their projects.
/// </summary>
[Process("System.Contour.GetInfo")]
public class SystemContourGetInfo : BaseTypedProcess<SystemContourGetInfoInitObject, SystemContourGetInfoContext, SystemContourGetInfoProcessResult>, IProcessScript
{
    public SystemContourGetInfo(JToken initObject, JObject session) : base(initObject, session)
    {
    }

    public override string Layer => "system";

    public StartDefinition Start()
    {
        var stage = new StartDefinition("Start");
        stage.GetNextStage = () => EnvGet;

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
        stage.GetData = stage => SuccessResult(Context);

        return stage;
    }

    public CRUDDefinition EnvGet()
    {
        var stage = new CRUDDefinition("Читаем значения окружения", "EnvironmentValue", "GetAll");
        // An empty data object; this process passes GetAll nothing to narrow the rows.
        stage.GetData = stage => new { };

        stage.GetNextStage = () =>
        {
            Context.Env = (JArray)Result["Models"];
            // Each group becomes a Name to Value object, as System.Mail.Execute builds its settings.
            Context.Identity = Group("Contour");
            // Group reads Context.Env, so these calls must stay after Env is assigned.
            Context.Protection = Group("Protection");
            return ArtifactsGet;
        };

        return stage;
    }

    public CRUDDefinition ArtifactsGet()
    {
        var stage = new CRUDDefinition("Читаем артефакты", "Artifact", "GetAll");
        stage.GetData = stage => new { };

        stage.GetNextStage = () =>
        {
            Context.Artifacts = (JArray)Result["Models"];
            // Lists each project once, in order of first appearance. For example, artifacts in
            // projects A, B, A give [A, B].
            Context.Projects = new JArray(Context.Artifacts.Select(a => (string)a["Project"]).Distinct());
            return Success;
        };

        return stage;
    }

    private JObject Group(string group)
    {
        // Stays an empty object when no row belongs to the group.
        var values = new JObject();
        foreach (var i in Context.Env.Where(i => (string)i["Group"] == group))
        {
            // A later row with the same Name overwrites an earlier one, so a duplicate name keeps
            // the last Value; values are stored as strings.
            values[(string)i["Name"]] = (string)i["Value"];
        }

        return values;
    }
}
