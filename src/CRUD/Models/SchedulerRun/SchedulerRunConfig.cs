using CRUD.Core.Settings;
using SAL.Schema;

namespace CRUD.Models.SchedulerRun;

/// <summary>
/// Provides configuration for the SchedulerRun model.
/// </summary>
public static class SchedulerRunConfig
{
    /// <summary>
    /// Gets the model configuration for SchedulerRun.
    /// </summary>
    public static readonly ModelConfig Value = new ()
    {   
        Name = "SchedulerRun",
        Table = "crud_run",
        ServiceType = "SchedulerRuns",
        KeyName = "Id",
        KeyType = "long",
        Type = "DapperSimple",
        Database = "scheduler",
        ExternalTable = true,
        Properties = new PropertyConfig[]
        {
            new() { Name = "Job_Id", Type = "long", IsRequired = true },
            new() { Name = "Scheduled_At", Type = "DateTime", IsRequired = true },
            new() { Name = "Started_At", Type = "DateTime?"},
            new() { Name = "Finished_At", Type = "DateTime?"},
            new() { Name = "Status", Type = "string", IsRequired = true, Enums = new object[]{"pending","running","retry-wait","succeeded","failed","cancelled"} },
            new() { Name = "Attempts", Type = "int", IsRequired = true },
            new() { Name = "Last_Error", Type = "JObject"},
            new() { Name = "Result", Type = "JObject"},
            new() { Name = "Reason", Type = "string"}
        },
        Handlers = new[] { "Get", "GetAll", "QueryFilter", "QueryFilterFirst", "QueryFilterSingle", "Config" }
    };
}
