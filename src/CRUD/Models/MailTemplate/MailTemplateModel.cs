/*
 * Describes mail templates stored in the system.mail_template table. It has four parts: a
 * ModelConfig listing the columns and enabled handlers, an entity class, an EF Core mapping and
 * context, and a Dapper-based repository built from that config. The repository runs the
 * connection string through ConnectionStrings.WithErrorDetail once and reuses the result for both
 * raw Npgsql connections and MailTemplateContext instances. Incoming JObjects become entities
 * through CreateEntity or UpdateEntity. Entities go back out through ToModel, which can limit
 * output to the requested property names.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json.Linq;
using Npgsql;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.MailTemplate;

public static class MailTemplateConfig
{
        /// <summary>
        /// KeyName and KeyType must stay in step with MailTemplateEntity.Id and
        /// IEntity&lt;long&gt;. Each property name here is also the JSON key the repository reads
        /// and writes, so a rename on one side alone leaves the other out of step.
        /// </summary>
        public static readonly ModelConfig Value = new()
        {
                Name = "MailTemplate",
                Table = "system.mail_template",
                ServiceType = "MailTemplates",
                KeyName = "Id",
                KeyType = "long",
                Type = "DapperSimple",
                Properties = new PropertyConfig[] {
                        new() {
                                // Name is also the column that the EF mapping below puts a unique
                                // index on.
                                Name = "Name",
                                Type = "string",
                                IsRequired = true,
                        },
                        new() {
                                Name = "Description",
                                Type = "string",
                        },
                        new() {
                                Name = "Subject",
                                Type = "string",
                                IsRequired = true,
                        },
                        new() {
                                Name = "Html",
                                Type = "string",
                        },
                        new() {
                                Name = "Text",
                                Type = "string",
                        },
                        new() {
                                Name = "Variables",
                                Type = "string",
                        },
                        new() {
                                Name = "CreatedAt",
                                Type = "DateTime?",
                        },
                        new() {
                                Name = "UpdatedAt",
                                Type = "DateTime?",
                        }
                },
                Handlers = [
                     "Add",
                     "Get",
                     "GetAll",
                     "GetList",
                     "QueryFilter",
                     "QueryFilterFirst",
                     "QueryFilterSingle",
                     "Update",
                     "Delete",
                     "Config",
                ],
        };
}

/// <summary>
/// Every column except Id is nullable, so a JSON object that omits a key maps to null rather than
/// failing.
/// </summary>
public class MailTemplateEntity : IEntity<long>
{
        public long Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Subject { get; set; }
        public string? Html { get; set; }
        public string? Text { get; set; }
        public string? Variables { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
}

public class MailTemplateEntityConfiguration : IEntityTypeConfiguration<MailTemplateEntity>
{
        public void Configure(EntityTypeBuilder<MailTemplateEntity> builder)
        {
                // This schema and name must agree with Table in MailTemplateConfig, since both the
                // Dapper path and EF address the same table.
                builder.ToTable("mail_template", "system");
                builder.HasKey(x => x.Id);
                builder.Property(x => x.Id)
                   .HasColumnName("id");
                // Values pass through ToUtc both when written and when read, and UpdatedAt repeats
                // the same pair.
                builder.Property(x => x.CreatedAt)
                   .HasConversion<DateTime?>(
                        time => time.ToUtc(),
                        time => time.ToUtc()
                   );
                builder.Property(x => x.UpdatedAt)
                   .HasConversion<DateTime?>(
                        time => time.ToUtc(),
                        time => time.ToUtc()
                   );
                // Two templates with the same Name are rejected only where the database schema was
                // built from this mapping.
                builder.HasIndex(x => x.Name)
                        .IsUnique(unique: true)
                        .HasDatabaseName("ux_system_mail_template_name");
        }
}

/// <summary>
/// The options constructor suits dependency injection. The string constructor is the one the
/// repository uses.
/// </summary>
public class MailTemplateContext : DbContext
{
        public MailTemplateContext(DbContextOptions<MailTemplateContext> options) : base(options)
        {
        }

        /// <summary>
        /// With the lower-case naming convention, PascalCase properties map to lower-case column
        /// names, so CreatedAt becomes createdat; Id is also named explicitly as id.
        /// </summary>
        public MailTemplateContext(string connection) : base(
                new DbContextOptionsBuilder<MailTemplateContext>()
                   .UseNpgsql(connection)
                   .UseLowerCaseNamingConvention()
                   .Options
        )
        {
        }

        public DbSet<MailTemplateEntity> MailTemplateCollection { get; set; } = null!;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
                // All table, key, conversion and index rules come from
                // MailTemplateEntityConfiguration, so changes belong there.
                modelBuilder.ApplyConfiguration(new MailTemplateEntityConfiguration());
        }
}

public class MailTemplateRepository : BaseCRUDDapperSimpleRepository<MailTemplateEntity, long>
{
        private readonly string _connection;

        public MailTemplateRepository(string connection) : base(MailTemplateConfig.Value)
        {
            // The adjusted string is stored once, so CreateConnection and CreateContext always
            // open against identical settings.
            _connection = ConnectionStrings.WithErrorDetail(connection);
        }

        public override NpgsqlConnection CreateConnection()
        {
                // Each call returns a new connection that the caller owns and must dispose.
                return new NpgsqlConnection(_connection);
        }

        public override DbContext CreateContext()
        {
                // Like CreateConnection, this returns a fresh context on every call for the caller
                // to dispose.
                return new MailTemplateContext(_connection);
        }

        /// <summary>
        /// Id is never read here and stays 0. Any key absent from the object yields null, because
        /// Value returns the default for a missing token.
        /// </summary>
        protected override MailTemplateEntity CreateEntity(JObject model) => new()
        {
                Name = model.Value<string?>("Name"),
                Description = model.Value<string?>("Description"),
                Subject = model.Value<string?>("Subject"),
                Html = model.Value<string?>("Html"),
                Text = model.Value<string?>("Text"),
                Variables = model.Value<string?>("Variables"),
                CreatedAt = model.Value<DateTime?>("CreatedAt"),
                UpdatedAt = model.Value<DateTime?>("UpdatedAt"),
        };

        /// <summary>
        /// Only keys present in the object are copied, so a patch of {"Subject":"Hi"} changes
        /// Subject alone. A key sent with an explicit null clears that field. Id is never changed.
        /// </summary>
        protected override MailTemplateEntity UpdateEntity(JObject model, MailTemplateEntity entity)
        {
                if (model.ContainsKey("Name"))
                        entity.Name = model.Value<string?>("Name");
                if (model.ContainsKey("Description"))
                        entity.Description = model.Value<string?>("Description");
                if (model.ContainsKey("Subject"))
                        entity.Subject = model.Value<string?>("Subject");
                if (model.ContainsKey("Html"))
                        entity.Html = model.Value<string?>("Html");
                if (model.ContainsKey("Text"))
                        entity.Text = model.Value<string?>("Text");
                if (model.ContainsKey("Variables"))
                        entity.Variables = model.Value<string?>("Variables");
                if (model.ContainsKey("CreatedAt"))
                        entity.CreatedAt = model.Value<DateTime?>("CreatedAt");
                if (model.ContainsKey("UpdatedAt"))
                        entity.UpdatedAt = model.Value<DateTime?>("UpdatedAt");

                return entity;
        }

        protected override MailTemplateEntity[] UpdateEntities(JObject[] models, MailTemplateEntity[] entities)
        {
                foreach (var entity in entities)
                {
                        // Pairs each entity with the first incoming object whose Id equals its
                        // key, so the two arrays may arrive in any order. With duplicate Ids, only
                        // the first object is applied.
                        var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id)!;
                        UpdateEntity(model, entity);
                }
                // The entities are modified in place, and the same array instance is returned.
                return entities;
        }

        /// <summary>
        /// A null returnProperties means every property is written. An empty array produces an
        /// empty object. Names are matched exactly, so "name" does not select Name.
        /// </summary>
        protected override JObject ToModel(MailTemplateEntity entity, string[] returnProperties)
        {
                var model = new JObject();
                // For example, ["Id","Subject"] yields only those two keys, and each later check
                // is skipped for the other fields.
                if (returnProperties?.Contains("Id") ?? true)
                        model["Id"] = entity.Id;
                if (returnProperties?.Contains("Name") ?? true)
                        model["Name"] = entity.Name;
                if (returnProperties?.Contains("Description") ?? true)
                        model["Description"] = entity.Description;
                if (returnProperties?.Contains("Subject") ?? true)
                        model["Subject"] = entity.Subject;
                if (returnProperties?.Contains("Html") ?? true)
                        model["Html"] = entity.Html;
                if (returnProperties?.Contains("Text") ?? true)
                        model["Text"] = entity.Text;
                if (returnProperties?.Contains("Variables") ?? true)
                        model["Variables"] = entity.Variables;
                if (returnProperties?.Contains("CreatedAt") ?? true)
                        model["CreatedAt"] = entity.CreatedAt;
                if (returnProperties?.Contains("UpdatedAt") ?? true)
                        model["UpdatedAt"] = entity.UpdatedAt;

                return model;
        }
}
