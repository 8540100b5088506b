// Stand-in for the platform's artifact service (Dynamic.*) over the Artifact registry's rows: git
// rows are the committed versions, draft rows the edits made here. CRUD.Models.Artifact.ArtifactEntity
// is the row shape the process tree reads an artifact's layer from.
using CRUD.Core.Definitions;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace CRUD.Models.Artifact
{
    public class ArtifactEntity
    {
        public string Layer { get; set; }
    }
}

namespace Platform
{
    /// <summary>
    /// Reads and writes artifact versions. A request names the artifact as
    /// {Key:{Project,Category,Name}} or {Command:{Project,Category,TypeName[,Origin]}}.
    /// </summary>
    [Command("Dynamic.Artifact.Get")]
    [Command("Dynamic.Upsert")]
    [Command("Dynamic.DeleteDraft")]
    public class ArtifactService(ICRUDServiceManager manager) : IRawCommandHandler
    {
        private MemoryModel Registry => (MemoryModel)manager.GetService("Artifact");

        /// <summary>
        /// The version that counts: the asked origin, else the draft, else the git one.
        /// </summary>
        public static JObject Version(JObject[] rows, string project, string category, string name, string origin = null)
        {
            var versions = rows.Where(r => (string)r["Project"] == project && (string)r["Category"] == category && (string)r["type_name"] == name).ToArray();
            return origin != null
                ? versions.FirstOrDefault(r => (string)r["Origin"] == origin)
                : versions.FirstOrDefault(r => (string)r["Origin"] == "draft") ?? versions.FirstOrDefault(r => (string)r["Origin"] == "git");
        }

        /// <summary>
        /// The counting version of every artifact of one project and category.
        /// </summary>
        public static JObject[] Versions(JObject[] rows, string project, string category)
        {
            return rows.Where(r => (string)r["Project"] == project && (string)r["Category"] == category)
                .Select(r => (string)r["type_name"]).Distinct()
                .Select(name => Version(rows, project, category, name)).ToArray();
        }

        public Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            var name = command["Key"] is JObject key ? key : (JObject)command["Command"];
            var (project, category, typeName) = ((string)name["Project"], (string)name["Category"], (string)(name["Name"] ?? name["TypeName"]));
            var rows = Registry.Rows;
            JObject answer;
            switch (commandName)
            {
                case "Dynamic.Artifact.Get":
                    var found = Version(rows, project, category, typeName, (string)name["Origin"]);
                    answer = new JObject { ["Found"] = found != null, ["Layer"] = found?["Layer"], ["Origin"] = found?["Origin"], ["SourceData"] = found?["SourceData"] };
                    break;
                case "Dynamic.Upsert":
                    var data = command["Data"] ?? command["SourceData"];
                    var draft = Version(rows, project, category, typeName, "draft");
                    if (draft != null)
                        Registry.Update(new JObject { ["Id"] = draft["Id"], ["SourceData"] = data });
                    else
                        Registry.Add(Registries.Artifact(project, category, typeName,
                            (string)command["Layer"] ?? (string)Version(rows, project, category, typeName, "git")?["Layer"], (JObject)data, "draft"));
                    answer = new JObject { ["Success"] = true, ["Errors"] = new JArray() };
                    break;
                default:
                    Registry.Remove(r => (string)r["Project"] == project && (string)r["Category"] == category && (string)r["type_name"] == typeName && (string)r["Origin"] == "draft");
                    answer = new JObject();
                    break;
            }
            return Task.FromResult(answer);
        }
    }
}
