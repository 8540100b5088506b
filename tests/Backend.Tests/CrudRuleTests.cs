/*
 * Checks the rules under the CRUD commands. These are refusals before any work, handler and model
 * checks made by calling a service executor or handler directly, matching, paging and projection
 * in QueryFilter, partial update, the single-match rule, and the UTC handling of DateHelper. Most
 * tests go through Command. Two resolve CRUD types directly, one from the Autofac container and
 * one from a fresh CRUDServiceManager. The DateHelper test calls static methods with no host
 * involved.
 */
using Autofac;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Models.MailLog;
using SAL.Abstractions;
using WFM.Sources.HELPER;
using static Backend.Tests.CrudCommandTests;

namespace Backend.Tests;

/// <summary>
/// The rules the CRUD commands rest on: validation, handler and model checks, filters, paging,
/// projection, partial update and single matches.
/// </summary>
public class CrudRuleTests : TestHost
{
    [Fact]
    public async Task Commands_are_refused_before_any_work()
    {
        // Each command is refused as ValidationError: an environment value with only a Name, a
        // mail log with Status "lost", an item without Name, and a Get with no Id.
        Assert.Equal("ValidationError", Code(await Command("EnvironmentValues.Add", new { Name = "Host" })));
        Assert.Equal("ValidationError", Code(await Command("MailLogs.Add", new { To = "a@b.c", Status = "lost" })));
        Assert.Equal("ValidationError", Code(await Command("ObneniaItems.Add", new { Comment = "no name" })));
        Assert.Equal("ValidationError", Code(await Command("MailLogs.Get")));

        var executor = Host.Container.Resolve<ICRUDServiceManager>().GetService("MailLog");
        // Calling the MailLog executor directly with Delete throws SALCommandException with code
        // HandlerNotConfigured.
        var refused = await Assert.ThrowsAsync<SALCommandException>(() => executor.ExecuteAsync("Delete", new JObject { ["Id"] = 1 }));
        Assert.Equal("HandlerNotConfigured", refused.Code);

        // The handler is built over a new CRUDServiceManager into which no model was loaded, so it
        // throws ModelNotLoaded.
        var unloaded = await Assert.ThrowsAsync<SALCommandException>(() => new MailLogGetCommandHandler(new CRUDServiceManager()).Handle("MailLogs.Get", new JObject { ["Id"] = 1 }, new SALContext()));
        Assert.Equal("ModelNotLoaded", unloaded.Code);
    }

    [Fact]
    public async Task QueryFilter_matches_pages_orders_and_projects()
    {
        Ok(await Command("ObneniaItems.DeleteAll"));
        foreach (var (name, priority) in new[] { ("Alpha", 1), ("alphabet", 2), ("beta", 3), ("ALP%", 4) })
            Ok(await Command("ObneniaItems.Add", new { Name = name, Priority = priority }));

        // Like matches substrings without regard to case, so "alp" matches Alpha, alphabet and
        // ALP%, giving 3. "p%" matches only ALP%, so the % is taken literally, not as a wildcard.
        var like = Ok(await Command("ObneniaItems.QueryFilter", new { Filter = Filter("Like", "Name", "alp") }));
        Assert.Equal(3, (long)like["TotalCount"]);
        Assert.Single(Ok(await Command("ObneniaItems.QueryFilter", new { Filter = Filter("Like", "Name", "p%") }))["Models"]);
        Assert.Single(Ok(await Command("ObneniaItems.QueryFilter", new { Filter = Filter("Equal", "Name", "Alpha") }))["Models"]);

        // An Or over two And groups matches beta (Priority 3) and Alpha, giving 2.
        var nested = new { Operator = "Or", Conditions = new object[] { Filter("Equal", "Priority", 3), Filter("Equal", "Name", "Alpha") } };
        Assert.Equal(2, (long)Ok(await Command("ObneniaItems.QueryFilter", new { Filter = nested }))["TotalCount"]);

        // By Priority descending the order is ALP%, beta, alphabet, Alpha. Offset 1 with Limit 2
        // gives beta and alphabet. TotalCount still counts all 4 rows, and ReturnProperties leaves
        // only Name on each model, without even Id.
        var page = Ok(await Command("ObneniaItems.QueryFilter", new { OrderBy = new { Field = "Priority", Desc = true }, Limit = 2, Offset = 1, ReturnProperties = new[] { "Name" } }));
        Assert.Equal(4, (long)page["TotalCount"]);
        Assert.Equal(new[] { "beta", "alphabet" }, page["Models"].Select(m => (string)m["Name"]));
        Assert.Equal(["Name"], ((JObject)page["Models"][0]).Properties().Select(p => p.Name));

        // Filtering on a field the model lacks is refused as UnknownField.
        Assert.Equal("UnknownField", Code(await Command("ObneniaItems.QueryFilter", new { Filter = Filter("Equal", "Colour", "red") })));
    }

    [Fact]
    public async Task Update_keeps_absent_fields_and_clears_null_ones()
    {
        var id = (long)Ok(await Command("ObneniaItems.Add", new { Name = "n", Comment = "c", Priority = 3 }))["Model"]["Id"];
        // The model is a JObject so Comment is sent as an explicit null. Fields left out of the
        // update (Name, Priority) keep their values, while the null Comment is cleared.
        var updated = Ok(await Command("ObneniaItems.Update", new { Model = new JObject { ["Id"] = id, ["Comment"] = null } }))["Model"];
        Assert.Equal(3, (int)updated["Priority"]);
        var stored = Ok(await Command("ObneniaItems.Get", new { Id = id }))["Model"];
        Assert.Equal("n", (string)stored["Name"]);
        Assert.Equal(JTokenType.Null, stored["Comment"].Type);
    }

    [Fact]
    public async Task QueryFilterSingle_is_null_without_a_match_and_refuses_two()
    {
        Ok(await Command("ObneniaItems.DeleteAll"));
        // With no match the Model is null. With Default true it is an empty model whose Id is 0.
        Assert.Equal(JTokenType.Null, Ok(await Command("ObneniaItems.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "none") }))["Model"].Type);
        Assert.Equal(0, (int)Ok(await Command("ObneniaItems.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "none"), Default = true }))["Model"]["Id"]);
        Ok(await Command("ObneniaItems.Add", new { Name = "twin" }));
        Ok(await Command("ObneniaItems.Add", new { Name = "twin" }));
        // Two rows with the same name make QueryFilterSingle fail with NotSingle.
        Assert.Equal("NotSingle", Code(await Command("ObneniaItems.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "twin") })));
    }

    [Fact]
    public void DateHelper_brings_times_to_utc_and_fills_parts_from_now()
    {
        var unspecified = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Unspecified);
        // An Unspecified time is relabelled as Utc at the same hour (10). A Local time is
        // converted with ToUniversalTime.
        Assert.Equal(DateTimeKind.Utc, DateHelper.ToUtc(unspecified).Kind);
        Assert.Equal(10, DateHelper.ToUtc(unspecified).Hour);
        var local = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Local);
        Assert.Equal(local.ToUniversalTime(), DateHelper.ToUtc(local));

        // Create with a null kind yields Utc. A null year is filled from the current UTC year. A
        // day the month does not have (30 February) throws ArgumentOutOfRangeException.
        var created = DateHelper.Create(2020, 2, 29, 1, 2, 3, 4, null);
        Assert.Equal(new DateTime(2020, 2, 29, 1, 2, 3, 4, DateTimeKind.Utc), created);
        Assert.Equal(DateTime.UtcNow.Year, DateHelper.Create(null, 1, 1, 0, 0, 0, 0, DateTimeKind.Local).Year);
        Assert.Throws<ArgumentOutOfRangeException>(() => DateHelper.Create(2021, 2, 30, 0, 0, 0, 0, null));
    }
}
