/*
 * The static import brings in CrudCommandTests.Filter so one-condition filters can be written
 * inline. One test runs System.Bench.Flow, which stores a bench record and has a child process
 * update it, then checks what repeated or incomplete input does. The other test fills environment
 * values and checks how System.Contour.GetInfo groups them and counts artifacts.
 */
using static Backend.Tests.CrudCommandTests;

namespace Backend.Tests;

/// <summary>
/// The bench flow with its child process, and the contour information.
/// </summary>
public class BenchContourTests : TestHost
{
    [Fact]
    public async Task Bench_flow_stores_the_record_and_the_child_touches_it_once()
    {
        // The table is emptied first because the later count expects exactly one record tagged
        // "t".
        Sql("default", "DELETE FROM system.bench_record");
        var flow = Ok(await Command("System.Bench.Flow", new { Tag = "t", Seq = 7, Payload = "p" }));
        // Touched is 1 both in the flow result and in the stored record, so the child updated the
        // record exactly once.
        Assert.Equal(1, (int)flow["Touched"]);
        var record = Ok(await Command("System.CRUD.Models.Action", new { Model = "BenchRecord", Action = "Get", Data = new { Id = (long)flow["Id"] } }))["Model"];
        Assert.Equal(1, (int)record["Touched"]);
        Assert.Equal("p", (string)record["Payload"]);
        Assert.NotEqual(JTokenType.Null, record["UpdatedAt"].Type);

        // Repeating the same Tag and Seq ends in StageFailed and leaves the record count at one.
        // Sending only Tag is refused earlier, as ValidationError.
        Assert.Equal("StageFailed", Code(await Command("System.Bench.Flow", new { Tag = "t", Seq = 7 })));
        Assert.Equal(1, (long)Ok(await Command("System.CRUD.Models.Action", new { Model = "BenchRecord", Action = "QueryFilter", Data = new { Filter = Filter("Equal", "Tag", "t") } }))["Total"]);
        Assert.Equal("ValidationError", Code(await Command("System.Bench.Flow", new { Tag = "t" })));
    }

    [Fact]
    public async Task Contour_info_collects_environment_groups_and_artifacts()
    {
        // Environment values are cleared so Env holds exactly the four added below.
        Ok(await Command("EnvironmentValues.DeleteAll"));
        foreach (var (group, name, value) in new[] { ("Contour", "Name", "dev"), ("Contour", "Stage", "test"), ("Protection", "Level", "high"), ("Mail", "Host", "localhost") })
            Ok(await Command("EnvironmentValues.Add", new { Group = group, Name = name, Value = value }));

        var info = Ok(await Command("System.Contour.GetInfo"));
        Assert.Equal(4, info["Env"].Count());
        // Identity and Protection gather the Contour and Protection groups into objects keyed by
        // each value's Name. The Mail value appears only in Env.
        Assert.Equal(JObject.FromObject(new { Name = "dev", Stage = "test" }), info["Identity"]);
        Assert.Equal(JObject.FromObject(new { Level = "high" }), info["Protection"]);
        // There is one WFM artifact per process. Projects is sorted before comparing because its
        // order is not fixed.
        Assert.Equal(WFM.Engine.ProcessEngine.Processes.Count, info["Artifacts"].Count(a => (string)a["Project"] == "WFM"));
        Assert.Equal(["FPH", "WFM"], info["Projects"].Select(p => (string)p).OrderBy(p => p));
    }
}
