/*
 * Describes the scheduler's job table as a model: a key Id of type long, seventeen fields, and six
 * handlers that include no Add, Update or Delete.
 */
using CRUD.Core.Settings;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob;

/// <summary>
/// The scheduler's own job table, read here; Handlers are the read-only cases of
/// SchedulerJobCRUDCommandExecutor.ExecuteAsync.
/// </summary>
public static class SchedulerJobConfig
{
    /// <summary>
    /// Each Name is spelled exactly as the SchedulerJobEntity property, underscores included, and
    /// each Type mirrors that property's C# type: Retry_Delay is TimeSpan and Retry_Backoff is
    /// decimal on both sides. Database and ExternalTable are set here in addition to the fields the
    /// other configs use.
    /// </summary>
    public static readonly ModelConfig Value = new ()
    {
        Name = "SchedulerJob",
        Table = "crud_job",
        ServiceType = "SchedulerJobs",
        KeyName = "Id",
        KeyType = "long",
        Type = "DapperSimple",
        Database = "scheduler",
        ExternalTable = true,
        Properties = new PropertyConfig[]
        {
            new() { Name = "Name", Type = "string", IsRequired = true },
            new() { Name = "Kind", Type = "string", IsRequired = true },
            new() { Name = "Process", Type = "string", IsRequired = true },
            new() { Name = "Initial_Data", Type = "JObject" },
            new() { Name = "Cron", Type = "string" },
            new() { Name = "Time_Zone", Type = "string" },
            new() { Name = "Run_At", Type = "DateTime?" },
            new() { Name = "Retry_Attempts", Type = "int", IsRequired = true },
            new() { Name = "Retry_Delay", Type = "TimeSpan", IsRequired = true },
            new() { Name = "Retry_Backoff", Type = "decimal", IsRequired = true },
            new() { Name = "Misfire", Type = "string" },
            new() { Name = "Enabled", Type = "bool", IsRequired = true },
            new() { Name = "Created_By", Type = "string" },
            new() { Name = "Created_At", Type = "DateTime", IsRequired = true },
            new() { Name = "Next_Run_At", Type = "DateTime?" },
            new() { Name = "Last_Status", Type = "string" },
            new() { Name = "Last_Run_At", Type = "DateTime?" }
        },
        Handlers = new[] { "Get", "GetAll", "QueryFilter", "QueryFilterFirst", "QueryFilterSingle", "Config" }
    };
}
