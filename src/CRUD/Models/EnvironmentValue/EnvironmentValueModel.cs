/*
 * Defines the EnvironmentValue model: a static config, the entity, its EF Core mapping and
 * context, and a repository that converts between JSON models and entities. The repository builds
 * new entities with CreateEntity and patches existing ones key by key with UpdateEntity or
 * UpdateEntities. It shapes answers with ToModel, which leaves out fields the caller did not ask
 * for. One connection string feeds both the Npgsql connection and the EF context. CreatedAt and
 * UpdatedAt are copied from the JSON like any other field; nothing here stamps them.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SAL.Abstractions;
using SAL.Schema;
using System;
using System.Linq;

namespace CRUD.Models.EnvironmentValue {
    /// <summary>
    /// Settings values grouped by Group and Name, e.g. the Mail group's Host, Port and From. Handlers
    /// lists every case of EnvironmentValueCRUDCommandExecutor.ExecuteAsync.
    /// </summary>
    public static class EnvironmentValueConfig {
        /// <summary>
        /// Properties lists every entity field except Id, with the same names and types as
        /// EnvironmentValueEntity. Handlers holds fourteen names.
        /// </summary>
        public static readonly ModelConfig Value = new ModelConfig() {
            Name = "EnvironmentValue",
            Table = "system.environment_value",
            ServiceType = "EnvironmentValues",
            KeyName = "Id",
            KeyType = "long",
            Type = "DapperSimple",
            Properties = new PropertyConfig[] {
                new PropertyConfig() { Name = "Group", Type = "string", IsRequired = true },
                new PropertyConfig() { Name = "Name", Type = "string", IsRequired = true },
                new PropertyConfig() { Name = "Value", Type = "string" },
                new PropertyConfig() { Name = "CreatedAt", Type = "DateTime?" },
                new PropertyConfig() { Name = "UpdatedAt", Type = "DateTime?" }
            },
            Handlers = new[] { "Add", "AddList", "Delete", "DeleteAll", "DeleteList", "Get", "GetAll", "GetList", "QueryFilter", "QueryFilterFirst", "QueryFilterSingle", "Update", "UpdateList", "Config" }
        };
    }

    /// <summary>
    /// Value is stored as text whatever it holds, so a port such as 587 is kept as the string
    /// "587".
    /// </summary>
    public class EnvironmentValueEntity : IEntity<long> {
        public long Id { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public Nullable<System.DateTime> CreatedAt { get; set; }
        public Nullable<System.DateTime> UpdatedAt { get; set; }
    }

    public class EnvironmentValueEntityConfiguration : IEntityTypeConfiguration<EnvironmentValueEntity> {
        public void Configure(EntityTypeBuilder<EnvironmentValueEntity> builder)
        {
            // This schema and table match Table in EnvironmentValueConfig.
            builder.ToTable("environment_value", "system");
            builder.HasKey(x => x.Id);
            // Only Id is named explicitly. The other columns follow the naming set in the
            // connection-string constructor.
            builder.Property(x => x.Id).HasColumnName("id");
            // Times are brought to UTC when written and when read.
            builder.Property(x => x.CreatedAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
            builder.Property(x => x.UpdatedAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
        }
    }

    /// <summary>
    /// There are two ways to build it: with options supplied from outside, or from a connection
    /// string, which adds Npgsql and lower-case naming. CreateContext below uses the second.
    /// </summary>
    public class EnvironmentValueContext : DbContext {
        public DbSet<EnvironmentValueEntity> EnvironmentValueCollection { get; set; }

        public EnvironmentValueContext(DbContextOptions<EnvironmentValueContext> options) : base(options)
        {
        }

        /// <summary>
        /// Lower-case naming maps Group to the column "group" and CreatedAt to createdat.
        /// </summary>
        public EnvironmentValueContext(string connection) : base(new DbContextOptionsBuilder<EnvironmentValueContext>().UseNpgsql(connection).UseLowerCaseNamingConvention().Options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new EnvironmentValueEntityConfiguration());
        }
    }

    public class EnvironmentValueRepository : BaseCRUDDapperSimpleRepository<EnvironmentValueEntity, long> {
        /// <summary>
        /// Set once after WithErrorDetail, and shared by CreateConnection and CreateContext.
        /// </summary>
        private readonly string _connection;

        public EnvironmentValueRepository(string connection) : base(EnvironmentValueConfig.Value)
        {
            _connection = connection.WithErrorDetail();
        }

        public override Npgsql.NpgsqlConnection CreateConnection()
        {
            // Each call returns a new connection that is not yet open.
            return new Npgsql.NpgsqlConnection(_connection);
        }

        public override DbContext CreateContext()
        {
            return new EnvironmentValueContext(_connection);
        }

        protected override EnvironmentValueEntity CreateEntity(Newtonsoft.Json.Linq.JObject model)
        {
            // Id is not read, so it stays 0. Any key absent from the model becomes null.
            return new EnvironmentValueEntity() {
                Group = model.Value<string>("Group"),
                Name = model.Value<string>("Name"),
                Value = model.Value<string>("Value"),
                CreatedAt = model.Value<Nullable<System.DateTime>>("CreatedAt"),
                UpdatedAt = model.Value<Nullable<System.DateTime>>("UpdatedAt")
            };
        }

        /// <summary>
        /// Only keys present in the model are applied; a key sent as null clears the field.
        /// </summary>
        protected override EnvironmentValueEntity UpdateEntity(Newtonsoft.Json.Linq.JObject model, EnvironmentValueEntity entity)
        {
            if (model.ContainsKey("Group")) entity.Group = model.Value<string>("Group");
            if (model.ContainsKey("Name")) entity.Name = model.Value<string>("Name");
            if (model.ContainsKey("Value")) entity.Value = model.Value<string>("Value");
            if (model.ContainsKey("CreatedAt")) entity.CreatedAt = model.Value<Nullable<System.DateTime>>("CreatedAt");
            if (model.ContainsKey("UpdatedAt")) entity.UpdatedAt = model.Value<Nullable<System.DateTime>>("UpdatedAt");
            return entity;
        }

        protected override EnvironmentValueEntity[] UpdateEntities(Newtonsoft.Json.Linq.JObject[] models, EnvironmentValueEntity[] entities)
        {
            foreach (var entity in entities) {
                // Each entity takes the first model with a matching Id, and later duplicates are
                // ignored.
                UpdateEntity(models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id), entity);
            }
            return entities;
        }

        protected override Newtonsoft.Json.Linq.JObject ToModel(EnvironmentValueEntity entity, string[] returnProperties)
        {
            var model = new Newtonsoft.Json.Linq.JObject();
            // A null returnProperties returns all six keys. ["Group","Value"] returns
            // {"Group":"Mail","Value":"587"}. Names are matched exactly, so "value" selects
            // nothing.
            if (returnProperties == null || returnProperties.Contains("Id")) model["Id"] = entity.Id;
            if (returnProperties == null || returnProperties.Contains("Group")) model["Group"] = entity.Group;
            if (returnProperties == null || returnProperties.Contains("Name")) model["Name"] = entity.Name;
            if (returnProperties == null || returnProperties.Contains("Value")) model["Value"] = entity.Value;
            if (returnProperties == null || returnProperties.Contains("CreatedAt")) model["CreatedAt"] = entity.CreatedAt;
            if (returnProperties == null || returnProperties.Contains("UpdatedAt")) model["UpdatedAt"] = entity.UpdatedAt;
            return model;
        }
    }
}
