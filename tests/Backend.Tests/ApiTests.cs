/*
 * Tests for the API registry commands, sent through Command and read back with Ok and Code. Roles
 * and catalogs are created as AUTH artifacts with Dynamic.Upsert, a method is registered with
 * System.WFM.API.Upsert, and the tests then read the artifacts' SourceData to see what the
 * registry changed in them. The private Upsert method is the shared setup for most tests, so
 * Remove, GetRelatedData and GetTree each run against the method, catalog and roles it leaves
 * behind.
 */
namespace Backend.Tests;

/// <summary>
/// The API registry jobs: methods upserted into and removed from the front handlers, their catalog
/// permissions and roles, and the process tree.
/// </summary>
public class ApiTests : TestHost
{
    /// <summary>
    /// Writes one AUTH artifact under the given category and name. The layer defaults to "system";
    /// passing another layer makes an artifact that the API upsert sees as belonging to a different
    /// layer.
    /// </summary>
    private Task<JObject> Artifact(string category, string name, object data, string layer = "system") =>
        Command("Dynamic.Upsert", new { Key = new { Project = "AUTH", Category = category, Name = name }, Data = data, Layer = layer });

    /// <summary>
    /// Reads an artifact back and returns its SourceData. The tests inspect this to see which Allow
    /// and Permissions entries the API commands wrote or removed.
    /// </summary>
    private async Task<JToken> Draft(string category, string name) =>
        Ok(await Command("Dynamic.Artifact.Get", new { Key = new { Project = "AUTH", Category = category, Name = name } }))["SourceData"];

    /// <summary>
    /// A catalog and two roles of the system layer; R2 already allows System.Mail.Send.
    /// </summary>
    private async Task<JToken> Upsert()
    {
        // The catalog must exist before the method is registered, because the upsert refuses a
        // catalog it cannot find.
        Ok(await Artifact("CATALOG", "SysCat", new { Permissions = Array.Empty<object>() }));
        Ok(await Artifact("ROLE", "R1", new { Allow = Array.Empty<string>() }));
        // R2 starts out allowing the method but is not listed in Roles below. This gives the
        // upsert a role to take the permission away from, so R2 is expected in removeRoles.
        Ok(await Artifact("ROLE", "R2", new { Allow = new[] { "System.Mail.Send" } }));
        // Registers the method with a command DTO holding one field (To) and a result DTO holding
        // one field (MailId). The other tests rely on these single fields.
        return Ok(await Command("System.WFM.API.Upsert", new
        {
            MethodName = "System.Mail.Send", Catalog = "SysCat", Roles = new[] { "R1" }, Description = "mail",
            CommandDTO = new[] { new { Name = "To", Type = "string" } },
            ResultDTO = new[] { new { Name = "MailId", Type = "string", Catalog = "SysCat" } }
        }));
    }

    [Fact]
    public async Task Upsert_adds_the_method_and_syncs_catalog_and_roles()
    {
        // R3 grants the method only through the System.Mail.* wildcard. The assertions below
        // expect it in neither removeRoles nor drafts, so only exact Allow entries are synced.
        Ok(await Artifact("ROLE", "R3", new { Allow = new[] { "System.Mail.*" } }));
        var first = await Upsert();
        // The front handler id is kept so the second upsert can be shown to update the same record
        // instead of adding a new one.
        var id = (long)first["frontHandler"]["Id"];
        Assert.Equal(["R1"], first["newRoles"].Select(r => (string)r));
        Assert.Equal(["R2"], first["removeRoles"].Select(r => (string)r));
        // drafts names every artifact the upsert changed, as Project/Category/Name, in this order.
        Assert.Equal(["AUTH/CATALOG/SysCat", "AUTH/ROLE/R1", "AUTH/ROLE/R2"], first["drafts"].Select(r => (string)r));
        Assert.Contains("System.Mail.Send", (await Draft("ROLE", "R1"))["Allow"].Select(a => (string)a));
        Assert.Empty((await Draft("ROLE", "R2"))["Allow"]);

        // Repeating the upsert with the same roles finds nothing to add or remove. The handler id
        // is unchanged.
        var again = Ok(await Command("System.WFM.API.Upsert", new { MethodName = "System.Mail.Send", Catalog = "SysCat", Roles = new[] { "R1" } }));
        Assert.Equal(id, (long)again["frontHandler"]["Id"]);
        Assert.Empty(again["newRoles"]);
        Assert.Empty(again["removeRoles"]);
        // Single checks that the repeated upsert did not add a second permission entry to the
        // catalog.
        Assert.Single((await Draft("CATALOG", "SysCat"))["Permissions"], p => (string)p["StrId"] == "System.Mail.Send");
    }

    [Fact]
    public async Task Upsert_refuses_a_missing_or_foreign_catalog()
    {
        // A catalog name with no artifact is refused as CatalogNotFound. A catalog that exists
        // only in the "obnenia" layer is refused as CatalogForeignLayer.
        Assert.Equal("CatalogNotFound", Code(await Command("System.WFM.API.Upsert", new { MethodName = "System.Mail.Send", Catalog = "Nope" })));
        Ok(await Artifact("CATALOG", "Other", new { Permissions = Array.Empty<object>() }, "obnenia"));
        Assert.Equal("CatalogForeignLayer", Code(await Command("System.WFM.API.Upsert", new { MethodName = "System.Mail.Send", Catalog = "Other" })));
    }

    [Fact]
    public async Task Remove_takes_the_method_out_of_handlers_catalog_and_roles()
    {
        // System.Auth.Invite was not registered by this test, and removing it is refused with
        // ApiCommitted.
        Assert.Equal("ApiCommitted", Code(await Command("System.WFM.API.Remove", new { MethodName = "System.Auth.Invite" })));

        await Upsert();
        // Remove reports whether the record was deleted, plus the catalog and the roles it
        // cleared. Afterwards both drafts no longer contain the method.
        var removed = Ok(await Command("System.WFM.API.Remove", new { MethodName = "System.Mail.Send" }));
        Assert.True((bool)removed["RecordDeleted"]);
        Assert.Equal("SysCat", (string)removed["Catalog"]);
        Assert.Equal(["R1"], removed["Roles"].Select(r => (string)r));
        Assert.Empty((await Draft("CATALOG", "SysCat"))["Permissions"]);
        Assert.Empty((await Draft("ROLE", "R1"))["Allow"]);
        // After removal, GetRelatedData still succeeds but returns an empty CommandDTO.
        Assert.Empty(Ok(await Command("System.WFM.API.GetRelatedData", new { MethodName = "System.Mail.Send" }))["CommandDTO"]);
    }

    [Fact]
    public async Task GetRelatedData_gives_dtos_roles_and_catalogs()
    {
        await Upsert();
        var related = Ok(await Command("System.WFM.API.GetRelatedData", new { MethodName = "System.Mail.Send" }));
        Assert.Equal("To", (string)related["CommandDTO"].Single()["Name"]);
        Assert.Equal("MailId", (string)related["ResultDTO"].Single()["Name"]);
        Assert.Equal("R1", (string)related["PermissionRoles"].Single()["RoleName"]);
        Assert.Equal("R1", (string)related["Roles"].Single()["Name"]);
        Assert.Equal("SysCat", (string)related["Catalogs"].Single()["Name"]);
        // The front handler is described as a POST to /command/ followed by the method name. Its
        // payload data carries the command DTO fields.
        Assert.Equal("POST /command/System.Mail.Send", (string)related["FrontHandler"]["Method"]);
        Assert.Equal("To", (string)related["FrontHandler"]["Payload"]["data"].Single()["Name"]);
    }

    [Fact]
    public async Task GetTree_places_every_process_in_its_catalog()
    {
        await Upsert();
        // GetTree splits each dotted process name into nested catalogs. For example,
        // System.Mail.Send becomes catalog System, then sub-catalog Mail, with a content entry
        // whose Action is Send.
        var tree = Ok(await Command("System.WFM.Process.GetTree"));
        var system = tree["Catalogs"].Single(c => (string)c["Name"] == "System");
        var mail = system["Catalogs"].Single(c => (string)c["Name"] == "Mail");
        var send = mail["Contents"].Single(p => (string)p["Action"] == "Send");
        // Send is expected to carry Permission but not Front, while System.Auth.Invite is expected
        // to be Front.
        Assert.True((bool)send["Permission"]);
        Assert.False((bool)send["Front"]);
        Assert.True((bool)tree["Processes"].Single(p => (string)p["Name"] == "System.Auth.Invite")["Front"]);
        // Processes has exactly one entry per process known to ProcessEngine.
        Assert.Equal(WFM.Engine.ProcessEngine.Processes.Count, tree["Processes"].Count());
        // Colors is keyed by action name and Layers by process-type name.
        Assert.Equal("#ff5722", (string)tree["Colors"]["Send"]);
        Assert.Equal("obnenia", (string)tree["Layers"]["ObneniaItemsAdd"]);
    }

    [Fact]
    public async Task Process_structure_and_model_properties()
    {
        // The process type is named without dots. Its init object comes back as anonymous-object
        // source text, with each field's type name as the value, four-space indents and "\n" line
        // breaks.
        var text = (string)Ok(await Process("System.WFM.Process.GetInitObjectStructure", new { ProcessTypeName = "SystemAuthInvite" }))["Value"];
        Assert.Equal("new {\n    Email = \"string\",\n    Name = \"string\",\n    Roles = \"JArray\",\n    TtlHours = \"long\",\n    RegisterUrl = \"string\"\n};", text);
        Assert.Equal("ProcessNotFound", Code(await Process("System.WFM.Process.GetInitObjectStructure", new { ProcessTypeName = "Nope" })));

        // GetProperties returns the model's config. For an unknown model it succeeds with a null
        // Config instead of an error code.
        Assert.Equal("system.mail_log", (string)Ok(await Process("System.WFM.CRUD.GetProperties", new { Model = "MailLog" }))["Config"]["Table"]);
        Assert.Equal(JTokenType.Null, Ok(await Process("System.WFM.CRUD.GetProperties", new { Model = "Nope" }))["Config"].Type);
    }
}
