// Plain stand-in for the sign-in service: invitations kept in memory, and the roles and permission
// catalogs read from the AUTH/ROLE and AUTH/CATALOG artifacts.
using System.Security.Cryptography;
using CRUD.Core.Definitions;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace Platform
{
    [Command("Auth.Invite.Create")]
    [Command("Auth.Invite.Purge")]
    [Command("Auth.Role.GetAll")]
    [Command("Auth.Permission.GetTree")]
    public class AuthService(ICRUDServiceManager manager) : IRawCommandHandler
    {
        private readonly List<JObject> _invites = [];
        private long _lastId;

        public Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            var artifacts = ((MemoryModel)manager.GetService("Artifact")).Rows;
            return Task.FromResult(commandName switch
            {
                "Auth.Invite.Create" => Create(command),
                "Auth.Invite.Purge" => Purge(command.Value<int?>("OlderThanDays") ?? 30),
                "Auth.Role.GetAll" => new JObject
                {
                    ["Roles"] = new JArray(ArtifactService.Versions(artifacts, "AUTH", "ROLE").Select(r => new JObject { ["Name"] = r["type_name"], ["Layer"] = r["Layer"] }))
                },
                _ => PermissionTree(ArtifactService.Versions(artifacts, "AUTH", "CATALOG"))
            });
        }

        /// <summary>
        /// Issues an invitation with a random token that expires TtlHours from now.
        /// </summary>
        private JObject Create(JObject command)
        {
            var invite = new JObject
            {
                ["Id"] = Interlocked.Increment(ref _lastId),
                ["Email"] = command["Email"],
                ["Name"] = command["Name"],
                ["Roles"] = command["Roles"] ?? new JArray(),
                ["Token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                ["ExpiresAt"] = DateTime.UtcNow.AddHours(command.Value<double?>("TtlHours") ?? 24)
            };
            lock (_invites) _invites.Add(invite);
            return (JObject)invite.DeepClone();
        }

        /// <summary>
        /// Removes the invitations that expired more than the given number of days ago.
        /// </summary>
        private JObject Purge(int olderThanDays)
        {
            var limit = DateTime.UtcNow.AddDays(-olderThanDays);
            lock (_invites) return new JObject { ["Purged"] = (long)_invites.RemoveAll(i => (DateTime)i["ExpiresAt"] < limit) };
        }

        private static JObject PermissionTree(JObject[] catalogs)
        {
            return new JObject
            {
                ["Catalogs"] = new JArray(catalogs.Select(c => new JObject { ["TypeName"] = c["type_name"], ["Layer"] = c["Layer"] })),
                ["Permissions"] = new JArray(catalogs.SelectMany(c => (c["SourceData"]?["Permissions"] as JArray ?? []).Select(p =>
                {
                    var permission = (JObject)p.DeepClone();
                    permission["Catalog"] = c["type_name"];
                    return permission;
                })))
            };
        }
    }
}
