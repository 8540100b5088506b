/*
 * Converts scheduler job records between JSON objects and SchedulerJobEntity for a Dapper-based
 * repository base. It also supplies the Npgsql connection and EF Core context that the base uses.
 * The constructor hands SchedulerJobConfig.Value to the base and keeps one connection string,
 * which both factory methods reuse. CreateEntity reads every field from the model, UpdateEntity
 * overwrites only the keys present, and UpdateEntities pairs each entity with the model whose Id
 * matches it. ToModel writes an entity back out, optionally trimmed to the requested names. Id is
 * read only for matching and written only by ToModel; neither CreateEntity nor UpdateEntity sets
 * it.
 */
using CRUD.Core.Implementations;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace CRUD.Models.SchedulerJob;

/// <summary>
/// Maps SchedulerJob rows between JSON and SchedulerJobEntity for the Dapper repository base.
/// </summary>
public class SchedulerJobRepository : BaseCRUDDapperSimpleRepository<SchedulerJobEntity, long>
{
    /// <summary>
    /// The connection string as changed by WithErrorDetail. It is set once in the constructor and
    /// shared by every connection and context this repository creates.
    /// </summary>
    private readonly string _connection;

    public SchedulerJobRepository(string connection) : base(SchedulerJobConfig.Value)
    {
        // WithErrorDetail is applied once here, not per call, so each connection and context gets
        // the same changed string.
        _connection = connection.WithErrorDetail();
    }

    public override NpgsqlConnection CreateConnection()
    {
        // Builds a new, unopened NpgsqlConnection on each call; this class keeps no reference to
        // it afterwards.
        return new NpgsqlConnection(_connection);
    }

    public override DbContext CreateContext()
    {
        // Also a new context on each call, built on the same connection string as the connections.
        return new SchedulerJobContext(_connection);
    }

    protected override SchedulerJobEntity CreateEntity(JObject model)
    {
        // Keys missing from the model fall back to the default of their type: null for the
        // strings, the JObject and the nullable DateTimes, and zero or false for the value types.
        // So an insert without Retry_Attempts, Retry_Delay or Enabled stores 0, TimeSpan.Zero and
        // false.
        return new SchedulerJobEntity
        {
            Name = model.Value<string>("Name"),
            Kind = model.Value<string>("Kind"),
            Process = model.Value<string>("Process"),
            Initial_Data = model.Value<JObject>("Initial_Data"),
            Cron = model.Value<string>("Cron"),
            Time_Zone = model.Value<string>("Time_Zone"),
            Run_At = model.Value<DateTime?>("Run_At"),
            Retry_Attempts = model.Value<int>("Retry_Attempts"),
            Retry_Delay = model.Value<TimeSpan>("Retry_Delay"),
            Retry_Backoff = model.Value<decimal>("Retry_Backoff"),
            Misfire = model.Value<string>("Misfire"),
            Enabled = model.Value<bool>("Enabled"),
            Created_By = model.Value<string>("Created_By"),
            Created_At = model.Value<DateTime>("Created_At"),
            Next_Run_At = model.Value<DateTime?>("Next_Run_At"),
            Last_Status = model.Value<string>("Last_Status"),
            Last_Run_At = model.Value<DateTime?>("Last_Run_At"),
        };
    }

    /// <summary>
    /// Only keys present in the model are applied; a key present with null clears the field.
    /// </summary>
    protected override SchedulerJobEntity UpdateEntity(JObject model, SchedulerJobEntity entity)
    {
        // ContainsKey tells an absent key, which keeps the stored value, from a key that was sent.
        // For example, a model of {"Enabled": false} changes only Enabled and leaves the other
        // sixteen fields as they were loaded.
        if (model.ContainsKey("Name")) entity.Name = model.Value<string>("Name");
        if (model.ContainsKey("Kind")) entity.Kind = model.Value<string>("Kind");
        if (model.ContainsKey("Process")) entity.Process = model.Value<string>("Process");
        if (model.ContainsKey("Initial_Data")) entity.Initial_Data = model.Value<JObject>("Initial_Data");
        if (model.ContainsKey("Cron")) entity.Cron = model.Value<string>("Cron");
        if (model.ContainsKey("Time_Zone")) entity.Time_Zone = model.Value<string>("Time_Zone");
        if (model.ContainsKey("Run_At")) entity.Run_At = model.Value<DateTime?>("Run_At");
        if (model.ContainsKey("Retry_Attempts")) entity.Retry_Attempts = model.Value<int>("Retry_Attempts");
        if (model.ContainsKey("Retry_Delay")) entity.Retry_Delay = model.Value<TimeSpan>("Retry_Delay");
        if (model.ContainsKey("Retry_Backoff")) entity.Retry_Backoff = model.Value<decimal>("Retry_Backoff");
        if (model.ContainsKey("Misfire")) entity.Misfire = model.Value<string>("Misfire");
        if (model.ContainsKey("Enabled")) entity.Enabled = model.Value<bool>("Enabled");
        if (model.ContainsKey("Created_By")) entity.Created_By = model.Value<string>("Created_By");
        if (model.ContainsKey("Created_At")) entity.Created_At = model.Value<DateTime>("Created_At");
        if (model.ContainsKey("Next_Run_At")) entity.Next_Run_At = model.Value<DateTime?>("Next_Run_At");
        if (model.ContainsKey("Last_Status")) entity.Last_Status = model.Value<string>("Last_Status");
        if (model.ContainsKey("Last_Run_At")) entity.Last_Run_At = model.Value<DateTime?>("Last_Run_At");
        // Returns the same instance it changed, so a caller can use either the argument or the
        // result.
        return entity;
    }

    protected override SchedulerJobEntity[] UpdateEntities(JObject[] models, SchedulerJobEntity[] entities)
    {
        // Entities are matched to models by Id, not by position, so the two arrays may arrive in
        // different orders. A model whose Id matches no entity is never used. If two models share
        // an Id, FirstOrDefault applies only the first.
        foreach (var entity in entities)
        {
            var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id);
            UpdateEntity(model!, entity);
        }
        return entities;
    }

    /// <summary>
    /// A null returnProperties includes every field; otherwise only the listed names.
    /// </summary>
    protected override JObject ToModel(SchedulerJobEntity entity, string[] returnProperties)
    {
        var model = new JObject();
        // Contains is an exact, case-sensitive match on these JSON names. For example, ["Id",
        // "Cron"] yields {"Id": ..., "Cron": ...}, an empty array yields {}, and "id" matches
        // nothing.
        if (returnProperties == null || returnProperties.Contains("Id")) model["Id"] = entity.Id;
        if (returnProperties == null || returnProperties.Contains("Name")) model["Name"] = entity.Name;
        if (returnProperties == null || returnProperties.Contains("Kind")) model["Kind"] = entity.Kind;
        if (returnProperties == null || returnProperties.Contains("Process")) model["Process"] = entity.Process;
        if (returnProperties == null || returnProperties.Contains("Initial_Data")) model["Initial_Data"] = entity.Initial_Data;
        if (returnProperties == null || returnProperties.Contains("Cron")) model["Cron"] = entity.Cron;
        if (returnProperties == null || returnProperties.Contains("Time_Zone")) model["Time_Zone"] = entity.Time_Zone;
        // An included nullable field with no value is written as JSON null rather than left out.
        if (returnProperties == null || returnProperties.Contains("Run_At")) model["Run_At"] = entity.Run_At;
        if (returnProperties == null || returnProperties.Contains("Retry_Attempts")) model["Retry_Attempts"] = entity.Retry_Attempts;
        if (returnProperties == null || returnProperties.Contains("Retry_Delay")) model["Retry_Delay"] = entity.Retry_Delay;
        if (returnProperties == null || returnProperties.Contains("Retry_Backoff")) model["Retry_Backoff"] = entity.Retry_Backoff;
        if (returnProperties == null || returnProperties.Contains("Misfire")) model["Misfire"] = entity.Misfire;
        if (returnProperties == null || returnProperties.Contains("Enabled")) model["Enabled"] = entity.Enabled;
        if (returnProperties == null || returnProperties.Contains("Created_By")) model["Created_By"] = entity.Created_By;
        if (returnProperties == null || returnProperties.Contains("Created_At")) model["Created_At"] = entity.Created_At;
        if (returnProperties == null || returnProperties.Contains("Next_Run_At")) model["Next_Run_At"] = entity.Next_Run_At;
        if (returnProperties == null || returnProperties.Contains("Last_Status")) model["Last_Status"] = entity.Last_Status;
        if (returnProperties == null || returnProperties.Contains("Last_Run_At")) model["Last_Run_At"] = entity.Last_Run_At;
        return model;
    }
}
