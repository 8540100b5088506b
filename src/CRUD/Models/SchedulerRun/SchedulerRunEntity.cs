using CRUD.Core.Definitions;
using Microsoft.EntityFrameworkCore;
using SAL.Abstractions;
using Newtonsoft.Json.Linq;
using SAL.Schema;

namespace CRUD.Models.SchedulerRun;

/// <summary>
/// Represents a SchedulerRun entity.
/// </summary>
public class SchedulerRunEntity : IEntity<long>
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    [SchemaProperty(Name = "Id", Type = "long", IsRequired = true)]
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the Job_Id.
    /// </summary>
    [SchemaProperty(Name = "Job_Id", Type = "long", IsRequired = true)]
    public long Job_Id { get; set; }

    /// <summary>
    /// Gets or sets the Scheduled_At.
    /// </summary>
    [SchemaProperty(Name = "Scheduled_At", Type = "DateTime", IsRequired = true)]
    public DateTime Scheduled_At { get; set; }

    /// <summary>
    /// Gets or sets the Started_At.
    /// </summary>
    [SchemaProperty(Name = "Started_At", Type = "DateTime?")]
    public DateTime? Started_At { get; set; }

    /// <summary>
    /// Gets or sets the Finished_At.
    /// </summary>
    [SchemaProperty(Name = "Finished_At", Type = "DateTime?")]
    public DateTime? Finished_At { get; set; }

    /// <summary>
    /// Gets or sets the Status.
    /// </summary>
    [SchemaProperty(Name = "Status", Type = "string", IsRequired = true)]
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the Attempts.
    /// </summary>
    [SchemaProperty(Name = "Attempts", Type = "int", IsRequired = true)]
    public int Attempts { get; set; }

    /// <summary>
    /// Gets or sets the Last_Error.
    /// </summary>
    [SchemaProperty(Name = "Last_Error", Type = "JObject")]
    public JObject? Last_Error { get; set; }

    /// <summary>
    /// Gets or sets the Result.
    /// </summary>
    [SchemaProperty(Name = "Result", Type = "JObject")]
    public JObject? Result { get; set; }

    /// <summary>
    /// Gets or sets the Reason.
    /// </summary>
    [SchemaProperty(Name = "Reason", Type = "string")]
    public string? Reason { get; set; }
}
