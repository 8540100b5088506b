using CRUD.Core.Implementations;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace CRUD.Models.SchedulerRun;

/// <summary>
/// A simple data access repository that uses Dapper to manage SchedulerRun objects in a PostgreSQL database.
/// </summary>
public class SchedulerRunRepository : BaseCRUDDapperSimpleRepository<SchedulerRunEntity, long>
{
    private readonly string _connection;

    /// <summary>
    /// Initializes a new instance of the SchedulerRunRepository class.
    /// </summary>
    /// <param name="connection">A connection string to an existing PostgreSQL database.</param>
    public SchedulerRunRepository(string connection) : base(SchedulerRunConfig.Value)
    {
        // WithErrorDetail is applied once here, so both the Dapper connections and the EF Core
        // contexts built below share the same adjusted connection string.
        _connection = connection.WithErrorDetail();
    }

    /// <summary>
    /// Creates and returns a new NpgsqlConnection object.
    /// </summary>
    /// <returns>A new NpgsqlConnection object.</returns>
    public override NpgsqlConnection CreateConnection()
    {
        // Each call returns a new, unopened connection; the caller owns it and must open and
        // dispose it.
        return new NpgsqlConnection(_connection);
    }
    
    /// <summary>
    /// Create an EF Core context using the service connection string.
    /// </summary>
    /// <returns>A new DbContext object.</returns>
    public override DbContext CreateContext()
    {
        // The context is built from the connection string rather than injected options, so it uses
        // the lowercase naming convention and the model configuration set up in
        // SchedulerRunContext.
        return new SchedulerRunContext(_connection);
    }
    
    /// <summary>
    /// Creates a new SchedulerRun entity based on the provided JObject model.
    /// </summary>
    /// <param name="model">The JObject model containing the data for the new entity.</param>
    /// <returns>The newly created SchedulerRun entity.</returns>
    protected override SchedulerRunEntity CreateEntity(JObject model)
    {
        // Keys missing from the model take default values: Job_Id and Attempts become 0 and
        // Scheduled_At becomes DateTime.MinValue, even though the config marks them required.
        return new SchedulerRunEntity
        {
            Job_Id = model.Value<long>("Job_Id"),
            Scheduled_At = model.Value<DateTime>("Scheduled_At"),
            Started_At = model.Value<DateTime?>("Started_At"),
            Finished_At = model.Value<DateTime?>("Finished_At"),
            Status = model.Value<string>("Status"),
            Attempts = model.Value<int>("Attempts"),
            Last_Error = model.Value<JObject>("Last_Error"),
            Result = model.Value<JObject>("Result"),
            Reason = model.Value<string>("Reason"),
        };
    }

    /// <summary>
    /// Updates an existing SchedulerRun entity based on the provided JObject model.
    /// </summary>
    /// <param name="model">The JObject model containing the data to update the entity with.</param>
    /// <param name="entity">The SchedulerRun entity to be updated.</param>
    /// <returns>The updated SchedulerRun entity.</returns>
    protected override SchedulerRunEntity UpdateEntity(JObject model, SchedulerRunEntity entity)
    {
        // Only keys present in the model are applied, so a partial model leaves other fields as
        // they were. A key that is present with a null value sets the field to null or to its
        // default.
        if (model.ContainsKey("Job_Id"))
            entity.Job_Id = model.Value<long>("Job_Id");
        if (model.ContainsKey("Scheduled_At"))
            entity.Scheduled_At = model.Value<DateTime>("Scheduled_At");
        if (model.ContainsKey("Started_At"))
            entity.Started_At = model.Value<DateTime?>("Started_At");
        if (model.ContainsKey("Finished_At"))
            entity.Finished_At = model.Value<DateTime?>("Finished_At");
        if (model.ContainsKey("Status"))
            entity.Status = model.Value<string>("Status");
        if (model.ContainsKey("Attempts"))
            entity.Attempts = model.Value<int>("Attempts");
        if (model.ContainsKey("Last_Error"))
            entity.Last_Error = model.Value<JObject>("Last_Error");
        if (model.ContainsKey("Result"))
            entity.Result = model.Value<JObject>("Result");
        if (model.ContainsKey("Reason"))
            entity.Reason = model.Value<string>("Reason");
        
        return entity;
    }
    
    /// <summary>
    /// Updates an array of entities with the provided models.
    /// </summary>
    /// <param name="models">An array of JObjects containing the updated properties.</param>
    /// <param name="entities">An array of SchedulerRunEntity objects to be updated.</param>
    /// <returns>An array of updated SchedulerRunEntity objects.</returns>
    protected override SchedulerRunEntity[] UpdateEntities(JObject[] models, SchedulerRunEntity[] entities)
    {
        // Models are matched to entities by the "Id" value, so each entity needs a model with the
        // same Id. If no model matches, FirstOrDefault yields null and UpdateEntity fails on
        // ContainsKey.
        foreach (var entity in entities)
        {
            // Duplicate Ids in models resolve to the first match; later duplicates are ignored.
            var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id);
            UpdateEntity(model!, entity);
        }

        return entities;
    }
    
    /// <summary>
    /// Performs a conversion of an SchedulerRunEntity to a JObject.
    /// </summary>
    /// <param name="entity">The SchedulerRunEntity to be converted.</param>
    /// <param name="returnProperties">Optional. An array of property names to include in the resulting JObject.</param>
    /// <returns>A JObject representation of the specified entity.</returns>
    /// <code>
    /// var returnProperties = new string[] { "Prop1" };
    /// var model1 = SchedulerRunRepository.ToModel(entity, returnProperties); // model1 == { Prop1 = "Value1" }
    /// var model2 = SchedulerRunRepository.ToModel(entity, null); // model2 == { Prop1 = "Value1", Prop2 = "Value2" }
    /// </code>
    protected override JObject ToModel(SchedulerRunEntity entity, string[] returnProperties)
    {
        // A null returnProperties includes every field. An empty array gives an empty object.
        // Names are matched case-sensitively.
        var model = new JObject();
        
        if (returnProperties == null || returnProperties.Contains("Id"))
            model["Id"] = entity.Id;

        if (returnProperties == null || returnProperties.Contains("Job_Id"))
            model["Job_Id"] = entity.Job_Id;

        if (returnProperties == null || returnProperties.Contains("Scheduled_At"))
            model["Scheduled_At"] = entity.Scheduled_At;

        if (returnProperties == null || returnProperties.Contains("Started_At"))
            model["Started_At"] = entity.Started_At;

        if (returnProperties == null || returnProperties.Contains("Finished_At"))
            model["Finished_At"] = entity.Finished_At;

        if (returnProperties == null || returnProperties.Contains("Status"))
            model["Status"] = entity.Status;

        if (returnProperties == null || returnProperties.Contains("Attempts"))
            model["Attempts"] = entity.Attempts;

        if (returnProperties == null || returnProperties.Contains("Last_Error"))
            model["Last_Error"] = entity.Last_Error;

        if (returnProperties == null || returnProperties.Contains("Result"))
            model["Result"] = entity.Result;

        if (returnProperties == null || returnProperties.Contains("Reason"))
            model["Reason"] = entity.Reason;

        return model;
    }
}
