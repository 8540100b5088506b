/*
 * Describes the scheduler attempt model as data: its table and database, a long key named Id,
 * seven typed properties with required flags, and the handlers the model exposes.
 * SchedulerAttemptRepository passes Value to its base class.
 */
using CRUD.Core.Settings;
using SAL.Schema;

namespace CRUD.Models.SchedulerAttempt
{
  public static class SchedulerAttemptConfig
  {
    /// <summary>
    /// One shared instance whose handler list names only Get, GetAll, the three query filters and
    /// Config, with no create, update or delete names.
    /// </summary>
    public static readonly ModelConfig Value = new ModelConfig()
    {
      Name = "SchedulerAttempt",
      Table = "crud_attempt",
      ServiceType = "SchedulerAttempts",
      KeyName = "Id",
      KeyType = "long",
      Type = "DapperSimple",
      Database = "scheduler",
      ExternalTable = true,
      Properties = new[]
      {
        new PropertyConfig()
        {
          // Property names keep their underscores and match both the entity members and the JSON
          // keys that the repository reads.
          Name = "Run_Id",
          Type = "long",
          IsRequired = true
        },
        new PropertyConfig()
        {
          Name = "Number",
          Type = "int",
          IsRequired = true
        },
        new PropertyConfig()
        {
          Name = "Process_Id",
          Type = "long?"
        },
        new PropertyConfig()
        {
          Name = "Started_At",
          Type = "DateTime",
          IsRequired = true
        },
        new PropertyConfig()
        {
          Name = "Finished_At",
          Type = "DateTime?"
        },
        new PropertyConfig()
        {
          Name = "Status",
          Type = "string",
          IsRequired = true,
          Enums = new object[] { "running", "succeeded", "failed", "lost" }
        },
        new PropertyConfig()
        {
          Name = "Error",
          Type = "JObject"
        }
      },
      Handlers = new[] { "Get", "GetAll", "QueryFilter", "QueryFilterFirst", "QueryFilterSingle", "Config" }
    };
  }
}
