// Stand-in for the platform's API registry queries: the persisted DTOs of front methods and the
// roles and catalogs linked to them, read from the FrontProcessHandler and Artifact registries.
using CRUD.Core.Definitions;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace Platform
{
    [Command("System.API.Command.DTO.Persisted")]
    [Command("System.API.Command.Permission.Role.Persisted")]
    [Command("System.Role.Persisted")]
    [Command("System.Catalog.Persisted")]
    public class ApiRegistryService(ICRUDServiceManager manager) : IRawCommandHandler
    {
        public Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            var artifacts = ((MemoryModel)manager.GetService("Artifact")).Rows;
            var roles = ArtifactService.Versions(artifacts, "AUTH", "ROLE");
            IEnumerable<JToken> items = commandName switch
            {
                "System.API.Command.DTO.Persisted" => Dto(command),
                "System.API.Command.Permission.Role.Persisted" => roles
                    .Where(r => (r["SourceData"]?["Allow"] as JArray ?? []).Any(a => (string)a == (string)command["MethodName"]))
                    .Select(r => new JObject { ["RoleName"] = r["type_name"], ["MethodName"] = command["MethodName"] }),
                "System.Role.Persisted" => Named(roles, command),
                _ => Named(ArtifactService.Versions(artifacts, "AUTH", "CATALOG"), command)
            };
            return Task.FromResult(new JObject { ["Items"] = new JArray(items) });
        }

        /// <summary>
        /// {MethodName} gives the method's CommandDTO, {Name: "method.result"} its ResultDTO.
        /// </summary>
        private IEnumerable<JToken> Dto(JObject command)
        {
            var name = (string)command["Name"];
            var result = name != null && name.EndsWith(".result");
            var method = result ? name[..^".result".Length] : (string)command["MethodName"] ?? name;
            var handler = ((MemoryModel)manager.GetService("FrontProcessHandler")).Rows.FirstOrDefault(r => (string)r["Method"] == method);
            return (handler?[result ? "ResultDTO" : "CommandDTO"] as JArray)?.ToArray() ?? [];
        }

        /// <summary>
        /// The artifacts whose names are in Filter.Value.Field.
        /// </summary>
        private static IEnumerable<JToken> Named(JObject[] versions, JObject command)
        {
            var names = (command["Filter"]?["Value"]?["Field"] as JArray ?? []).Select(n => (string)n).ToHashSet();
            return versions.Where(v => names.Contains((string)v["type_name"]))
                .Select(v => new JObject { ["Name"] = v["type_name"], ["Layer"] = v["Layer"], ["Origin"] = v["Origin"], ["SourceData"] = v["SourceData"] });
        }
    }
}
