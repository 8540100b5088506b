/*
 * Each test drives the backend the way a user would, sending command or process lines through
 * TestHost and reading the answer's result with Ok or its error code with Code. Action wraps the
 * generic System.CRUD.Models.Action command, so each CRUD step names a model and an action. Rows
 * stay in the database between tests. Tests that count rows therefore first clear their table,
 * with DeleteAll or with raw SQL.
 */
using static Backend.Tests.CrudCommandTests;

namespace Backend.Tests;

/// <summary>
/// Processes over the models, started as their users start them: front commands as commands, the
/// others as process lines.
/// </summary>
public class ProcessTests : TestHost
{
    /// <summary>
    /// Puts model, action and payload into one command's data. The shape of the answer depends on
    /// the action: Model, Models or Total.
    /// </summary>
    private Task<JObject> Action(string model, string action, object data) => Command("System.CRUD.Models.Action", new { Model = model, Action = action, Data = data });

    [Fact]
    public async Task CRUD_Models_Action_runs_the_models_actions()
    {
        // Clearing first makes the QueryFilter total of 1 count only the row added here.
        Ok(await Action("BenchRecord", "DeleteAll", new { }));
        var added = Ok(await Action("BenchRecord", "Add", new { Tag = "t", Seq = 1, Touched = 0 }))["Model"];
        var id = (long)added["Id"];
        Assert.Equal("t", (string)Ok(await Action("BenchRecord", "Get", new { Id = id }))["Model"]["Tag"]);
        // Update takes the whole row under Model, not loose fields. Touched going from 0 to 5
        // shows the stored row changed.
        Assert.Equal(5, (int)Ok(await Action("BenchRecord", "Update", new { Model = new { Id = id, Tag = "t", Seq = 1, Touched = 5 } }))["Model"]["Touched"]);
        Assert.Equal(1, (long)Ok(await Action("BenchRecord", "QueryFilter", new { Filter = Filter("Equal", "Tag", "t") }))["Total"]);
    }

    [Fact]
    public async Task CRUD_Models_Action_refuses_what_the_model_does_not_allow()
    {
        // Each refusal has its own code. AddList is not enabled for this model, Frob is no action
        // at all, Get without Id and Add without Tag fail validation, and an unknown model is
        // ModelNotLoaded.
        Assert.Equal("HandlerNotConfigured", Code(await Action("BenchRecord", "AddList", new { })));
        Assert.Equal("UnknownAction", Code(await Action("BenchRecord", "Frob", new { })));
        Assert.Equal("ValidationError", Code(await Action("BenchRecord", "Get", new { })));
        Assert.Equal("ValidationError", Code(await Action("BenchRecord", "Add", new { Seq = 2, Touched = 0 })));
        Assert.Equal("ModelNotLoaded", Code(await Action("Nope", "Get", new { Id = 1 })));
    }

    [Fact]
    public async Task Front_command_without_a_required_field_starts_no_process()
    {
        Ok(await Action("BenchRecord", "DeleteAll", new { }));
        Ok(await Action("BenchRecord", "Add", new { Tag = "kept", Seq = 1, Touched = 0 }));
        // Data is left out entirely here, whereas Action always sends it. The rejected command
        // must not delete anything, which the one kept row proves.
        Assert.Equal("ValidationError", Code(await Command("System.CRUD.Models.Action", new { Model = "BenchRecord", Action = "DeleteAll" })));
        Assert.Single(Ok(await Action("BenchRecord", "GetAll", new { }))["Models"]);
    }

    [Fact]
    public async Task CRUD_Models_QueryPage_searches_sorts_and_pages()
    {
        // Clearing the log makes the totals below count only these four rows.
        Sql("default", "DELETE FROM system.mail_log");
        foreach (var (to, subject, status) in new[] { ("ann@x.io", "Hello", "sent"), ("bob@x.io", "hello again", "queued"), ("cid@y.io", "Report", "sent"), ("dan@x.io", "other", "sent") })
            Ok(await Command("MailLogs.Add", new { To = to, Subject = subject, Status = status }));

        // "HELLO" matches "Hello" and "hello again" regardless of case, so Total is 2. Sorted by
        // To descending, bob comes before ann, and Limit 1 keeps only bob. Total counts every
        // match, not just the page.
        var page = Ok(await Command("System.CRUD.Models.QueryPage", new { Model = "MailLog", Search = "HELLO", SortCol = "To", SortDir = "desc", Limit = 1 }));
        Assert.Equal(2, (long)page["Total"]);
        Assert.Equal("bob@x.io", (string)page["Models"].Single()["To"]);

        // An unknown sort column is not an error. The rows come back as ann, bob, cid, dan, so
        // Offset 1 with Limit 2 yields bob and cid while Total stays 4.
        var fallback = Ok(await Command("System.CRUD.Models.QueryPage", new { Model = "MailLog", SortCol = "Nope", Offset = 1, Limit = 2 }));
        Assert.Equal(4, (long)fallback["Total"]);
        Assert.Equal(new[] { "bob@x.io", "cid@y.io" }, fallback["Models"].Select(m => (string)m["To"]));

        // Search and Filter combine. "x.io" matches ann, bob and dan, and Status sent then drops
        // the queued bob.
        var filtered = Ok(await Command("System.CRUD.Models.QueryPage", new { Model = "MailLog", Search = "x.io", Filter = Filter("Equal", "Status", "sent") }));
        Assert.Equal(new[] { "ann@x.io", "dan@x.io" }, filtered["Models"].Select(m => (string)m["To"]));
    }

    [Fact]
    public async Task Obnenia_items_are_added_and_counted()
    {
        Ok(await Command("ObneniaItems.DeleteAll"));
        // The process answers with ItemId. The stored row keeps Note in its Comment field and sets
        // CreatedAt itself, checked against UTC now.
        var id = (long)Ok(await Process("Obnenia.Items.Add", new { Name = "a", Note = "n" }))["ItemId"];
        var stored = Ok(await Command("ObneniaItems.Get", new { Id = id }))["Model"];
        Assert.Equal("n", (string)stored["Comment"]);
        Assert.True(DateTime.UtcNow - (DateTime)stored["CreatedAt"] < TimeSpan.FromMinutes(1));
        Assert.Equal("ValidationError", Code(await Process("Obnenia.Items.Add", new { Note = "no name" })));

        // Twenty-five rows added as a list plus the one above gives the 26 that Count reports
        // under Items.
        Ok(await Command("ObneniaItems.AddList", new { Models = Enumerable.Range(0, 25).Select(i => new { Name = "n" + i }) }));
        Assert.Equal(26, (int)Ok(await Process("Obnenia.Items.Count"))["Items"]);
    }

    [Fact]
    public async Task GetCommandStructure_gives_a_models_config()
    {
        Assert.Equal("system.mail_log", (string)Ok(await Process("System.WFM.CRUD.GetCommandStructure", new { Model = "MailLog" }))["Config"]["Table"]);
        Assert.Equal("ModelNotLoaded", Code(await Process("System.WFM.CRUD.GetCommandStructure", new { Model = "Nope" })));
    }

    [Fact]
    public async Task Docker_restart_logs_the_container_asked_for()
    {
        // The restart handler reports on stderr, so Console.Error is swapped for a writer. The
        // finally block restores it even if a call fails.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try
        {
            Ok(await Command("System.WFM.Docker.Containers.Restart", new { ContainerName = "web-1" }));
            // Without ContainerName the command still succeeds, using the default container name
            // checked below.
            Ok(await Command("System.WFM.Docker.Containers.Restart"));
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Contains("'web-1'", log.ToString());
        Assert.Contains("'sample-front_process_handlers-1'", log.ToString());
    }
}
