/*
 * Defines the CmdTesterCase model end to end: a static config, the entity, its EF Core mapping and
 * context, a repository that converts JSON to entities and back, and an executor that maps command
 * names to repository calls. A command reaches CmdTesterCaseCRUDCommandExecutor, which reads the
 * command's fields and calls the repository. The repository builds entities with CreateEntity,
 * patches them with UpdateEntity, and shapes each answer with ToModel. It keeps one connection
 * string and builds both its Npgsql connection and its EF context from it. Only five commands are
 * wired, so reading goes through QueryFilterSingle alone.
 */
using System.Linq;
using System.Threading.Tasks;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json.Linq;
using Npgsql;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.CmdTesterCase
{
    /// <summary>
    /// A saved test case of one command: CommandName and Name together name it, Case is the command
    /// JSON as text. Handlers lists every case of CmdTesterCaseCRUDCommandExecutor.ExecuteAsync.
    /// </summary>
    public static class CmdTesterCaseConfig
    {
        /// <summary>
        /// Properties lists every entity field except Id, which KeyName and KeyType describe. Each
        /// Name is the JSON key the repository reads.
        /// </summary>
        public static readonly ModelConfig Value = new ModelConfig()
        {
            Name = "CmdTesterCase",
            Table = "system.cmd_tester_case",
            ServiceType = "CmdTesterCases",
            KeyName = "Id",
            KeyType = "long",
            Type = "DapperSimple",
            Properties =
            [
                new PropertyConfig() { Name = "CommandName", Type = "string", IsRequired = true },
                new PropertyConfig() { Name = "Name", Type = "string", IsRequired = true },
                new PropertyConfig() { Name = "Description", Type = "string" },
                new PropertyConfig() { Name = "Front", Type = "bool" },
                new PropertyConfig() { Name = "Case", Type = "string", IsRequired = true }
            ],
            Handlers = ["Add", "QueryFilterSingle", "Update", "Delete", "Config"]
        };
    }

    /// <summary>
    /// The property names match the JSON keys that CreateEntity, UpdateEntity and ToModel read and
    /// write.
    /// </summary>
    public class CmdTesterCaseEntity : IEntity<long>
    {
        public long Id { get; set; }
        public string CommandName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Front { get; set; }
        public string Case { get; set; }
    }

    public class CmdTesterCaseEntityConfiguration : IEntityTypeConfiguration<CmdTesterCaseEntity>
    {
        public void Configure(EntityTypeBuilder<CmdTesterCaseEntity> builder)
        {
            // This schema and table match Table in CmdTesterCaseConfig, so a change to one needs
            // the same change to the other.
            builder.ToTable("cmd_tester_case", "system");
            builder.HasKey(x => x.Id);
            // Only Id gets an explicit column name. When the context is built from a connection
            // string, the other columns take their names from lower-case naming.
            builder.Property(x => x.Id).HasColumnName("id");
            // One case per command and name; a second one fails at the database.
            builder.HasIndex(x => new { x.CommandName, x.Name }).IsUnique().HasDatabaseName("ux_system_cmd_tester_case_command_name");
        }
    }

    /// <summary>
    /// There are two ways to build it: with options supplied from outside, or from a connection
    /// string, which adds Npgsql and lower-case naming. CreateContext in the repository uses the
    /// second.
    /// </summary>
    public class CmdTesterCaseContext : DbContext
    {
        public DbSet<CmdTesterCaseEntity> CmdTesterCaseCollection { get; set; }

        public CmdTesterCaseContext(DbContextOptions<CmdTesterCaseContext> options) : base(options)
        {
        }

        public CmdTesterCaseContext(string connection) : base(new DbContextOptionsBuilder<CmdTesterCaseContext>().UseNpgsql(connection).UseLowerCaseNamingConvention().Options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new CmdTesterCaseEntityConfiguration());
        }
    }

    public class CmdTesterCaseRepository : BaseCRUDDapperSimpleRepository<CmdTesterCaseEntity, long>
    {
        /// <summary>
        /// Set once in the constructor after WithErrorDetail, and shared by CreateConnection and
        /// CreateContext so both reach the same database.
        /// </summary>
        private readonly string _connection;

        public CmdTesterCaseRepository(string connection) : base(CmdTesterCaseConfig.Value)
        {
            _connection = connection.WithErrorDetail();
        }

        /// <summary>
        /// Each call returns a new NpgsqlConnection that is not yet open.
        /// </summary>
        public override NpgsqlConnection CreateConnection() => new(_connection);

        public override DbContext CreateContext() => new CmdTesterCaseContext(_connection);

        /// <summary>
        /// Id is not read, so a new entity keeps Id 0. An absent Front becomes false, and absent
        /// strings become null.
        /// </summary>
        protected override CmdTesterCaseEntity CreateEntity(JObject model) => new()
        {
            CommandName = model.Value<string>("CommandName"),
            Name = model.Value<string>("Name"),
            Description = model.Value<string>("Description"),
            Front = model.Value<bool>("Front"),
            Case = model.Value<string>("Case")
        };

        /// <summary>
        /// Only keys present in the model are applied; a key sent as null clears the field.
        /// </summary>
        protected override CmdTesterCaseEntity UpdateEntity(JObject model, CmdTesterCaseEntity entity)
        {
            if (model.ContainsKey("CommandName")) entity.CommandName = model.Value<string>("CommandName");
            if (model.ContainsKey("Name")) entity.Name = model.Value<string>("Name");
            if (model.ContainsKey("Description")) entity.Description = model.Value<string>("Description");
            if (model.ContainsKey("Front")) entity.Front = model.Value<bool>("Front");
            if (model.ContainsKey("Case")) entity.Case = model.Value<string>("Case");
            return entity;
        }

        /// <summary>
        /// Each entity is patched from the model whose Id equals its own. If two models carry the
        /// same Id, the first one in the array wins.
        /// </summary>
        protected override CmdTesterCaseEntity[] UpdateEntities(JObject[] models, CmdTesterCaseEntity[] entities)
        {
            foreach (var entity in entities)
            {
                UpdateEntity(models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id), entity);
            }
            return entities;
        }

        /// <summary>
        /// A null returnProperties selects all six keys. Otherwise only the listed names are used,
        /// matched exactly: ["Id","Name"] yields {"Id":7,"Name":"smoke"}, and [] yields {}.
        /// </summary>
        protected override JObject ToModel(CmdTesterCaseEntity entity, string[] returnProperties)
        {
            var model = new JObject();
            if (returnProperties?.Contains("Id") ?? true) model["Id"] = entity.Id;
            if (returnProperties?.Contains("CommandName") ?? true) model["CommandName"] = entity.CommandName;
            if (returnProperties?.Contains("Name") ?? true) model["Name"] = entity.Name;
            if (returnProperties?.Contains("Description") ?? true) model["Description"] = entity.Description;
            if (returnProperties?.Contains("Front") ?? true) model["Front"] = entity.Front;
            if (returnProperties?.Contains("Case") ?? true) model["Case"] = entity.Case;
            return model;
        }
    }

    /// <summary>
    /// Runs the CmdTesterCase commands against the repository and answers under Model.
    /// </summary>
    public class CmdTesterCaseCRUDCommandExecutor : ICRUDCommandExecutor
    {
        private readonly ICRUDDapperSimpleRepository<JObject, CmdTesterCaseEntity, long> repository;

        public CmdTesterCaseCRUDCommandExecutor(ICRUDDapperSimpleRepository<JObject, CmdTesterCaseEntity, long> repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// These five names are the same five as Handlers in CmdTesterCaseConfig. Any other name,
        /// Get included, throws HandlerNotConfigured at call time.
        /// </summary>
        public Task<JObject> ExecuteAsync(string commandName, JObject command)
            => commandName switch
            {
                "Add" => AddAsync(command),
                "QueryFilterSingle" => QueryFilterSingleAsync(command),
                "Update" => UpdateAsync(command),
                "Delete" => DeleteAsync(command),
                "Config" => ConfigAsync(command),
                _ => throw new SALCommandException("HandlerNotConfigured", $"Действие '{commandName}' не входит в Handlers модели 'CmdTesterCase'")
            };

        /// <summary>
        /// Only the model's fields are copied, so an Id sent by the caller is dropped.
        /// </summary>
        public async Task<JObject> AddAsync(JObject command)
            => JObject.FromObject(new {
                Model = await repository.AddAsync(JObject.FromObject(new {
                    CommandName = command.Value<string>("CommandName"),
                    Name = command.Value<string>("Name"),
                    Description = command.Value<string>("Description"),
                    Front = command.Value<bool?>("Front") ?? false,
                    Case = command.Value<string>("Case")
                }), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// Reads only Filter, Default and ReturnProperties. An absent Filter becomes an empty
        /// ConditionGroup.
        /// </summary>
        public async Task<JObject> QueryFilterSingleAsync(JObject command)
            => JObject.FromObject(new {
                Model = await repository.QueryFilterSingleAsync(
                    command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                    command.Value<bool?>("Default") ?? false,
                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        public async Task<JObject> UpdateAsync(JObject command)
        {
            // The cast needs Model to be a JSON object. UpdateEntity above has no branch for Id,
            // so an Id inside Model only picks the row.
            var model = (JObject)command["Model"];
            return JObject.FromObject(new {
                Model = await repository.UpdateAsync(model.Value<long>("Id"), model, command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
            });
        }

        public async Task<JObject> DeleteAsync(JObject command)
        {
            // An absent Id reads as 0. The answer is an empty object.
            await repository.DeleteAsync(command.Value<long>("Id"));
            return new JObject();
        }

        /// <summary>
        /// Ignores the command and serialises the static CmdTesterCaseConfig.Value.
        /// </summary>
        public Task<JObject> ConfigAsync(JObject command)
            => Task.FromResult(JObject.FromObject(CmdTesterCaseConfig.Value));
    }
}
