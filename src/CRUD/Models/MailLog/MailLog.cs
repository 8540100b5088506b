/*
 * Describes one mail log record in four matching ways: a model description, an entity class, an
 * Entity Framework Core mapping with its context, and a repository that turns JSON objects into
 * entities and back. The repository passes the model description to its base class. It gives that
 * base class Npgsql connections and EF contexts, both built from the same connection string after
 * ConnectionStrings.WithErrorDetail has processed it. CreateEntity builds a new record from JSON,
 * UpdateEntity patches only the keys that are present, and ToModel projects an entity back to
 * JSON, optionally limited to chosen properties.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Settings;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using CRUD.Core.Implementations;
using CRUD.Core.Syntax;
using Npgsql;

namespace CRUD.Models.MailLog;

/// <summary>
/// Table must match the schema and name passed to ToTable in MailLogEntityConfiguration, or the two
/// access paths would use different tables.
/// </summary>
public static class MailLogConfig
{
	/// <summary>
	/// Properties leaves out Id; the key is described only through KeyName and KeyType. Status is
	/// required and lists queued, sent and failed as its allowed values, and Handlers names the
	/// operations this model declares.
	/// </summary>
	public static readonly ModelConfig Value = new()
	{
		Name = "MailLog",
		Table = "system.mail_log",
		ServiceType = "MailLogs",
		KeyName = "Id",
		KeyType = "long",
		Type = "DapperSimple",
		Properties =
		[
			new PropertyConfig { Name = "To", Type = "string", IsRequired = true },
			new PropertyConfig { Name = "Subject", Type = "string" },
			new PropertyConfig { Name = "Status", Type = "string", IsRequired = true, Enums = ["queued", "sent", "failed"] },
			new PropertyConfig { Name = "RunId", Type = "long?" },
			new PropertyConfig { Name = "MailId", Type = "string" },
			new PropertyConfig { Name = "Error", Type = "string" },
			new PropertyConfig { Name = "CreatedAt", Type = "DateTime?" },
			new PropertyConfig { Name = "SentAt", Type = "DateTime?" },
		],
		Handlers = ["Add", "Get", "GetAll", "GetList", "QueryFilter", "QueryFilterFirst", "QueryFilterSingle", "Update", "Config"]
	};
}

/// <summary>
/// CreateEntity never sets Id, so a freshly built entity keeps the default value 0.
/// </summary>
public class MailLogEntity : IEntity<long>
{
	public long Id { get; set; }
	public string To { get; set; }
	public string Subject { get; set; }
	public string Status { get; set; }
	public long? RunId { get; set; }
	public string MailId { get; set; }
	public string Error { get; set; }
	public DateTime? CreatedAt { get; set; }
	public DateTime? SentAt { get; set; }
}

public class MailLogEntityConfiguration : IEntityTypeConfiguration<MailLogEntity>
{
	public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<MailLogEntity> builder)
	{
		builder.ToTable("mail_log", "system");
		builder.HasKey(x => x.Id);
		// Only id is named explicitly. Other columns take their names from the naming convention
		// set on the options; the string constructor applies the lower-case convention, so SentAt
		// maps to sentat.
		builder.Property(x => x.Id).HasColumnName("id");
		// The same ToUtc call is used for both the write and the read conversion, so a value
		// passes through it when saved and again when loaded.
		builder.Property(x => x.CreatedAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
		builder.Property(x => x.SentAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
	}
}

public class MailLogContext : DbContext
{
#pragma warning disable CS8618
	/// <summary>
	/// The warning is suppressed because DbContext fills in DbSet properties when it is
	/// constructed.
	/// </summary>
	public DbSet<MailLogEntity> MailLogCollection { get; set; }
#pragma warning restore CS8618

	public MailLogContext(DbContextOptions<MailLogContext> options) : base(options)
	{
	}

	/// <summary>
	/// Builds its own options from a bare connection string using Npgsql and the lower-case naming
	/// convention, which the column mapping above depends on.
	/// </summary>
	public MailLogContext(string connection)
		: base(new DbContextOptionsBuilder<MailLogContext>().UseNpgsql(connection).UseLowerCaseNamingConvention().Options)
	{
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		modelBuilder.ApplyConfiguration(new MailLogEntityConfiguration());
	}
}

public class MailLogRepository : BaseCRUDDapperSimpleRepository<MailLogEntity, long>
{
	private readonly string _connection;
	
	/// <summary>
	/// The processed string is stored once, so raw connections and EF contexts always use identical
	/// settings.
	/// </summary>
	public MailLogRepository(string connection) : base(MailLogConfig.Value) => _connection = ConnectionStrings.WithErrorDetail(connection);
	public override NpgsqlConnection CreateConnection() => new(_connection);
	public override DbContext CreateContext() => new MailLogContext(_connection);

	/// <summary>
	/// Id is not read from the JSON, and a missing key yields null, so an object with only To and
	/// Status gives an entity whose other fields are null.
	/// </summary>
	protected override MailLogEntity CreateEntity(JObject model) => new()
	{
		To = model.Value<string>("To"),
		Subject = model.Value<string>("Subject"),
		Status = model.Value<string>("Status"),
		RunId = model.Value<long?>("RunId"),
		MailId = model.Value<string>("MailId"),
		Error = model.Value<string>("Error"),
		CreatedAt = model.Value<DateTime?>("CreatedAt"),
		SentAt = model.Value<DateTime?>("SentAt"),
	};

	/// <summary>
	/// Tests ContainsKey before each assignment, so an absent key leaves the field unchanged while
	/// a key present with a null value clears it: {"Error": null} sets Error to null and leaves
	/// Status as it was.
	/// </summary>
	protected override MailLogEntity UpdateEntity(JObject model, MailLogEntity entity)
	{
		if (model.ContainsKey("To")) entity.To = model.Value<string>("To");
		if (model.ContainsKey("Subject")) entity.Subject = model.Value<string>("Subject");
		if (model.ContainsKey("Status")) entity.Status = model.Value<string>("Status");
		if (model.ContainsKey("RunId")) entity.RunId = model.Value<long?>("RunId");
		if (model.ContainsKey("MailId")) entity.MailId = model.Value<string>("MailId");
		if (model.ContainsKey("Error")) entity.Error = model.Value<string>("Error");
		if (model.ContainsKey("CreatedAt")) entity.CreatedAt = model.Value<DateTime?>("CreatedAt");
		if (model.ContainsKey("SentAt")) entity.SentAt = model.Value<DateTime?>("SentAt");
		return entity;
	}

	/// <summary>
	/// Pairs each entity with the first model whose Id equals the entity's Id; if several models
	/// share an Id, only the first is applied.
	/// </summary>
	protected override MailLogEntity[] UpdateEntities(JObject[] models, MailLogEntity[] entities)
	{
		foreach (var entity in entities)
		{
			var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id);
			UpdateEntity(model, entity);
		}
		return entities;
	}

	/// <summary>
	/// A null returnProperties returns all nine fields. Otherwise the names must match exactly, so
	/// ["Id","Status"] yields only those two keys and unknown names are ignored.
	/// </summary>
	protected override JObject ToModel(MailLogEntity entity, string[] returnProperties)
	{
		JObject res = new();
		if (returnProperties == null || returnProperties.Contains("Id")) res["Id"] = entity.Id;
		if (returnProperties == null || returnProperties.Contains("To")) res["To"] = entity.To;
		if (returnProperties == null || returnProperties.Contains("Subject")) res["Subject"] = entity.Subject;
		if (returnProperties == null || returnProperties.Contains("Status")) res["Status"] = entity.Status;
		if (returnProperties == null || returnProperties.Contains("RunId")) res["RunId"] = entity.RunId;
		if (returnProperties == null || returnProperties.Contains("MailId")) res["MailId"] = entity.MailId;
		if (returnProperties == null || returnProperties.Contains("Error")) res["Error"] = entity.Error;
		if (returnProperties == null || returnProperties.Contains("CreatedAt")) res["CreatedAt"] = entity.CreatedAt;
		if (returnProperties == null || returnProperties.Contains("SentAt")) res["SentAt"] = entity.SentAt;
		return res;
	}
}
