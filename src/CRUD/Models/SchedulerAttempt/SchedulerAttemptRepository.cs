/*
 * Attempt repository built on the Dapper base class and configured by SchedulerAttemptConfig.
 * Dapper connections and EF contexts both come from one connection string, adjusted once in the
 * constructor. CreateEntity and UpdateEntity turn incoming JObjects into entities. UpdateEntities
 * pairs batch models with loaded rows by Id, and ToModel turns entities back into JObjects trimmed
 * to the requested properties.
 */
using System.Linq;
using CRUD.Core.Implementations;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace CRUD.Models.SchedulerAttempt
{
  public class SchedulerAttemptRepository : BaseCRUDDapperSimpleRepository<SchedulerAttemptEntity, long>
  {
    /// <summary>
    /// Holds the string after WithErrorDetail, so both factories connect with the same settings.
    /// </summary>
    private readonly string _connection;

    public SchedulerAttemptRepository(string connection) : base(SchedulerAttemptConfig.Value)
    {
      _connection = ConnectionStrings.WithErrorDetail(connection);
    }

    public override NpgsqlConnection CreateConnection()
    {
      return new NpgsqlConnection(_connection);
    }

    public override DbContext CreateContext()
    {
      return new SchedulerAttemptContext(_connection);
    }

    protected override SchedulerAttemptEntity CreateEntity(JObject model)
    {
      // Id is not read here. A missing key gives the type's default, so an empty model yields
      // Run_Id 0, Number 0, and null for Process_Id, Finished_At, Status and Error.
      return new SchedulerAttemptEntity()
      {
        Run_Id = model.Value<long>("Run_Id"),
        Number = model.Value<int>("Number"),
        Process_Id = model.Value<long?>("Process_Id"),
        Started_At = model.Value<System.DateTime>("Started_At"),
        Finished_At = model.Value<System.DateTime?>("Finished_At"),
        Status = model.Value<string>("Status"),
        Error = model.Value<JObject>("Error")
      };
    }

    /// <summary>
    /// Partial update: only keys that are present are copied. For example, {"Status":"failed"}
    /// changes Status alone, while an explicit null clears a nullable field such as Finished_At.
    /// </summary>
    protected override SchedulerAttemptEntity UpdateEntity(JObject model, SchedulerAttemptEntity entity)
    {
      if (model.ContainsKey("Run_Id"))
      {
        entity.Run_Id = model.Value<long>("Run_Id");
      }
      if (model.ContainsKey("Number"))
      {
        entity.Number = model.Value<int>("Number");
      }
      if (model.ContainsKey("Process_Id"))
      {
        entity.Process_Id = model.Value<long?>("Process_Id");
      }
      if (model.ContainsKey("Started_At"))
      {
        entity.Started_At = model.Value<System.DateTime>("Started_At");
      }
      if (model.ContainsKey("Finished_At"))
      {
        entity.Finished_At = model.Value<System.DateTime?>("Finished_At");
      }
      if (model.ContainsKey("Status"))
      {
        entity.Status = model.Value<string>("Status");
      }
      if (model.ContainsKey("Error"))
      {
        entity.Error = model.Value<JObject>("Error");
      }
      return entity;
    }

    protected override SchedulerAttemptEntity[] UpdateEntities(JObject[] models, SchedulerAttemptEntity[] entities)
    {
      foreach (var entity in entities)
      {
        // Expects a model whose Id matches each entity. When models share an Id, the first one
        // wins.
        var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id);
        UpdateEntity(model, entity);
      }
      return entities;
    }

    protected override JObject ToModel(SchedulerAttemptEntity entity, string[] returnProperties)
    {
      var model = new JObject();
      // A null returnProperties includes every field. Otherwise only names listed with exact,
      // case-sensitive spelling are included, so ["Id","Status"] gives two keys.
      if (returnProperties?.Contains("Id") ?? true) { model["Id"] = entity.Id; }
      if (returnProperties?.Contains("Run_Id") ?? true) { model["Run_Id"] = entity.Run_Id; }
      if (returnProperties?.Contains("Number") ?? true) { model["Number"] = entity.Number; }
      if (returnProperties?.Contains("Process_Id") ?? true) { model["Process_Id"] = entity.Process_Id; }
      if (returnProperties?.Contains("Started_At") ?? true) { model["Started_At"] = entity.Started_At; }
      if (returnProperties?.Contains("Finished_At") ?? true) { model["Finished_At"] = entity.Finished_At; }
      if (returnProperties?.Contains("Status") ?? true) { model["Status"] = entity.Status; }
      if (returnProperties?.Contains("Error") ?? true) { model["Error"] = entity.Error; }
      return model;
    }
  }
}
