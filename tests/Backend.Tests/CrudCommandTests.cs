/*
 * Drives each model's commands, named Model.Action, through the command line and checks the field
 * names each one returns. Results sit under Model for single records and Models for lists. The
 * total count field differs by model: TotalCount, ModelsCount or TotalLength. Some tests seed rows
 * with raw SQL on the "default" or "scheduler" connection, so those rows carry fixed values or ids
 * the commands can then address. The Filter helper at the end is shared with the other test
 * classes through a static import.
 */
namespace Backend.Tests;

/// <summary>
/// One test per model's command surface, each sent as a command line.
/// </summary>
public class CrudCommandTests : TestHost
{
    [Fact]
    public async Task EnvironmentValues_add_get_and_delete()
    {
        // Clears the table so the ids and the final null Get are not affected by rows from earlier
        // runs.
        Ok(await Command("EnvironmentValues.DeleteAll"));
        var added = Ok(await Command("EnvironmentValues.Add", new { Group = "Mail", Name = "Host", Value = "localhost" }))["Model"];
        // Add returns the stored model, including its database id.
        Assert.True((long)added["Id"] > 0);
        Assert.Equal("localhost", (string)Ok(await Command("EnvironmentValues.Get", new { Id = (long)added["Id"] }))["Model"]["Value"]);

        // AddList takes Models and returns them with ids. DeleteList takes those ids as Ids.
        var list = Ok(await Command("EnvironmentValues.AddList", new { Models = new[] { new { Group = "G", Name = "A" }, new { Group = "G", Name = "B" } } }))["Models"];
        Assert.Equal(2, list.Count());
        Ok(await Command("EnvironmentValues.DeleteList", new { Ids = list.Select(m => (long)m["Id"]) }));
        Ok(await Command("EnvironmentValues.Delete", new { Id = (long)added["Id"] }));
        // Get on a deleted id still succeeds, with a null Model.
        Assert.Equal(JTokenType.Null, Ok(await Command("EnvironmentValues.Get", new { Id = (long)added["Id"] }))["Model"].Type);
    }

    [Fact]
    public async Task MailLogs_add_and_read()
    {
        // The timestamp is sent without a zone and read back at the same clock time with Kind Utc.
        var id = (long)Ok(await Command("MailLogs.Add", new { To = "a@b.c", Status = "queued", CreatedAt = "2026-01-01T10:00:00" }))["Model"]["Id"];
        var got = Ok(await Command("MailLogs.Get", new { Id = id }))["Model"];
        Assert.Equal(new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc), (DateTime)got["CreatedAt"]);
        Assert.Equal(id, (long)Ok(await Command("MailLogs.GetList", new { Ids = new[] { id } }))["Models"][0]["Id"]);
        Assert.Contains(Ok(await Command("MailLogs.GetAll"))["Models"], m => (long)m["Id"] == id);
        // QueryFilterFirst returns one Model. The QueryFilter below orders by Id descending and
        // expects the new row first, so it relies on that row having the highest Id among logs to
        // this recipient.
        var first = Ok(await Command("MailLogs.QueryFilterFirst", new { Filter = Filter("Equal", "Id", id) }))["Model"];
        Assert.Equal("queued", (string)first["Status"]);
        Assert.Equal(id, (long)Ok(await Command("MailLogs.QueryFilter", new { Filter = Filter("Equal", "To", "a@b.c"), OrderBy = new { Field = "Id", Desc = true } }))["Models"][0]["Id"]);
    }

    [Fact]
    public async Task MailTemplates_find_update_delete_and_config()
    {
        // The template row is deleted before inserting, so the name matches exactly one row and
        // QueryFilterSingle does not refuse two.
        Sql("default", "DELETE FROM system.mail_template WHERE name = 'test.tpl'; INSERT INTO system.mail_template (name, subject) VALUES ('test.tpl', 'Hi')");
        var found = Ok(await Command("MailTemplates.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "test.tpl") }))["Model"];
        Assert.Equal("Hi", (string)found["Subject"]);
        // Update receives only Id and Subject, and returns the model with the new Subject.
        Assert.Equal("Bye", (string)Ok(await Command("MailTemplates.Update", new { Model = new { Id = (long)found["Id"], Subject = "Bye" } }))["Model"]["Subject"]);
        Ok(await Command("MailTemplates.Delete", new { Id = (long)found["Id"] }));
        Assert.Equal(JTokenType.Null, Ok(await Command("MailTemplates.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "test.tpl") }))["Model"].Type);
        // Config returns the model's configuration, including its Table.
        Assert.Equal("system.mail_template", (string)Ok(await Command("MailTemplates.Config"))["Table"]);
    }

    [Fact]
    public async Task ObneniaItems_full_surface()
    {
        Ok(await Command("ObneniaItems.DeleteAll"));
        var one = Ok(await Command("ObneniaItems.Add", new { Name = "one", Comment = "c", Priority = 2 }))["Model"];
        // AddList with one model returns a one-element Models array. Its first element is the
        // second item.
        var two = Ok(await Command("ObneniaItems.AddList", new { Models = new[] { new { Name = "two" } } }))["Models"][0];
        Assert.Equal("c", (string)Ok(await Command("ObneniaItems.Get", new { Id = (long)one["Id"] }))["Model"]["Comment"]);
        Assert.Equal(2, Ok(await Command("ObneniaItems.GetAll"))["Models"].Count());
        Assert.Equal(2, Ok(await Command("ObneniaItems.GetList", new { Ids = new[] { (long)one["Id"], (long)two["Id"] } }))["Models"].Count());
        Ok(await Command("ObneniaItems.UpdateList", new { Models = new[] { new { Id = (long)two["Id"], Priority = 5 } } }));
        // With no filter and ordering by Priority descending, the first item is the one raised to
        // 5, above the other item's 2.
        Assert.Equal(5, (int)Ok(await Command("ObneniaItems.QueryFilterFirst", new { OrderBy = new { Field = "Priority", Desc = true } }))["Model"]["Priority"]);
        Ok(await Command("ObneniaItems.DeleteList", new { Ids = new[] { (long)two["Id"] } }));
        Ok(await Command("ObneniaItems.Delete", new { Id = (long)one["Id"] }));
        // QueryFilter with no arguments at all counts every row. After both deletes the count is
        // 0.
        Assert.Equal(0, (long)Ok(await Command("ObneniaItems.QueryFilter"))["TotalCount"]);
        Assert.Equal("obnenia_items", (string)Ok(await Command("ObneniaItems.Config"))["Table"]);
    }

    [Fact]
    public async Task Scheduler_models_read_the_scheduler_tables()
    {
        // Rows are deleted from crud_attempt, then crud_run, then crud_job, so rows that reference
        // a run or job go before it. Fixed ids (7001 to 7003) let the commands below address the
        // seeded rows directly.
        Sql("scheduler", """
            DELETE FROM crud_attempt; DELETE FROM crud_run; DELETE FROM crud_job;
            INSERT INTO crud_job (id, name, kind, process, initial_data, retry_delay, retry_backoff, enabled) VALUES (7001, 'job', 'cron', 'P', '{"a":1}', '00:02:00', 1.5, true);
            INSERT INTO crud_run (id, job_id, scheduled_at, status, attempts, result) VALUES (7002, 7001, '2026-01-01T00:00:00Z', 'succeeded', 1, '{"ok":true}');
            INSERT INTO crud_attempt (id, run_id, number, started_at, status, error) VALUES (7003, 7002, 1, '2026-01-01T00:00:00Z', 'failed', '{"code":"X"}');
            """);
        var job = Ok(await Command("SchedulerJobs.Get", new { Id = 7001 }))["Model"];
        // Field names keep the column's underscores (Initial_Data, Retry_Delay). JSON columns come
        // back as objects, and the interval column comes back as a TimeSpan.
        Assert.Equal(1, (int)job["Initial_Data"]["a"]);
        Assert.Equal(TimeSpan.FromMinutes(2), (TimeSpan)job["Retry_Delay"]);
        Assert.Single(Ok(await Command("SchedulerJobs.GetAll"))["Models"]);
        Assert.Single(Ok(await Command("SchedulerJobs.QueryFilter", new { Filter = Filter("Equal", "Name", "job") }))["Models"]);
        Assert.Equal("crud_job", (string)Ok(await Command("SchedulerJobs.Config"))["Table"]);

        var run = Ok(await Command("SchedulerRuns.QueryFilterSingle", new { Filter = Filter("Equal", "Job_Id", 7001) }))["Model"];
        Assert.True((bool)run["Result"]["ok"]);
        // For runs, the total is returned as ModelsCount.
        Assert.Equal(1, (long)Ok(await Command("SchedulerRuns.QueryFilter"))["ModelsCount"]);

        var attempt = Ok(await Command("SchedulerAttempts.Get", new { Id = 7003 }))["Model"];
        Assert.Equal("X", (string)attempt["Error"]["code"]);
        // A timestamp with a zone comes back with Kind Utc.
        Assert.Equal(DateTimeKind.Utc, ((DateTime)attempt["Started_At"]).Kind);
        Assert.Equal(1, (long)Ok(await Command("SchedulerAttempts.QueryFilter", new { Filter = Filter("Equal", "Status", "failed") }))["TotalLength"]);
    }

    [Fact]
    public async Task CmdTesterCases_find_update_delete_and_config()
    {
        // The column named case is quoted because CASE is an SQL keyword. The commandname column
        // is read back as CommandName.
        Sql("default", "DELETE FROM system.cmd_tester_case; INSERT INTO system.cmd_tester_case (commandname, name, \"case\") VALUES ('MailLogs.Add', 'one', '{}')");
        var found = Ok(await Command("CmdTesterCases.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "one") }))["Model"];
        Assert.Equal("MailLogs.Add", (string)found["CommandName"]);
        Assert.Equal("d", (string)Ok(await Command("CmdTesterCases.Update", new { Model = new { Id = (long)found["Id"], Description = "d" } }))["Model"]["Description"]);
        Ok(await Command("CmdTesterCases.Delete", new { Id = (long)found["Id"] }));
        Assert.Equal(JTokenType.Null, Ok(await Command("CmdTesterCases.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "one") }))["Model"].Type);
        // For this model the config is checked through ServiceType rather than Table.
        Assert.Equal("CmdTesterCases", (string)Ok(await Command("CmdTesterCases.Config"))["ServiceType"]);
    }

    /// <summary>
    /// Builds a filter group holding one condition, in the shape QB.Filter and QB.Condition
    /// produce. For example, Filter("Equal", "Name", "job") gives Operator "And" with one condition
    /// whose Type is "string", Field is "Name", Operator is "Equal" and Value is "job". Type is
    /// "string" even when the value is a number, as with Id or Job_Id.
    /// </summary>
    internal static object Filter(string op, string field, object value, string group = "And") =>
        new { Operator = group, Conditions = new[] { new { Type = "string", Field = field, Operator = op, Value = value } } };
}
