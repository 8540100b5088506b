/*
 * Maps scheduler job rows to SchedulerJobEntity for EF Core. The entity mirrors the columns, the
 * configuration names the table and key and adds value conversions, and the context applies that
 * configuration when its model is built. Only the string constructor sets Npgsql and lower-case
 * naming; with options supplied from outside, those settings come from whoever built the options.
 */
using CRUD.Core.Definitions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace CRUD.Models.SchedulerJob;

/// <summary>
/// One scheduled job; property names match the columns and JSON keys.
/// </summary>
public class SchedulerJobEntity : IEntity<long>
{
    public long Id { get; set; }
    public string? Name { get; set; }
    public string? Kind { get; set; }
    public string? Process { get; set; }
    public JObject? Initial_Data { get; set; }
    public string? Cron { get; set; }
    public string? Time_Zone { get; set; }
    public DateTime? Run_At { get; set; }
    /// <summary>
    /// Retry_Attempts, Retry_Delay, Retry_Backoff, Enabled and Created_At are the non-nullable
    /// value types, and all five are IsRequired in SchedulerJobConfig.
    /// </summary>
    public int Retry_Attempts { get; set; }
    public TimeSpan Retry_Delay { get; set; }
    public decimal Retry_Backoff { get; set; }
    public string? Misfire { get; set; }
    public bool Enabled { get; set; }
    public string? Created_By { get; set; }
    public DateTime Created_At { get; set; }
    public DateTime? Next_Run_At { get; set; }
    public string? Last_Status { get; set; }
    public DateTime? Last_Run_At { get; set; }
}

public class SchedulerJobEntityConfiguration : IEntityTypeConfiguration<SchedulerJobEntity>
{
    public void Configure(EntityTypeBuilder<SchedulerJobEntity> builder)
    {
        // The table name matches SchedulerJobConfig.Table.
        builder.ToTable("crud_job");
        builder.HasKey(x => x.Id);
        // Only Id is named explicitly. The other columns rely on the lower-case naming set by the
        // string constructor.
        builder.Property(x => x.Id).HasColumnName("id");
        // Initial_Data is jsonb and goes through JSON text both ways.
        builder.Property(x => x.Initial_Data)
            .HasColumnType("jsonb")
            .HasConversion(v => v.ToIndentedJson(), v => JObject.Parse(v));
        // Times are brought to UTC when written and when read.
        builder.Property(x => x.Run_At).HasConversion(time => time.ToUtc(), time => time.ToUtc());
        builder.Property(x => x.Created_At).HasConversion(time => time.ToUtc(), time => time.ToUtc());
        builder.Property(x => x.Next_Run_At).HasConversion(time => time.ToUtc(), time => time.ToUtc());
        builder.Property(x => x.Last_Run_At).HasConversion(time => time.ToUtc(), time => time.ToUtc());
    }
}

public class SchedulerJobContext : DbContext
{
    public DbSet<SchedulerJobEntity> SchedulerJobCollection { get; set; }

    public SchedulerJobContext(DbContextOptions<SchedulerJobContext> options) : base(options)
    {}

    /// <summary>
    /// Lower-case naming maps Retry_Attempts to retry_attempts, matching the explicit "id".
    /// </summary>
    public SchedulerJobContext(string connection) :
        base(new DbContextOptionsBuilder<SchedulerJobContext>().UseNpgsql(connection).UseLowerCaseNamingConvention().Options)
    {}

    /// <summary>
    /// Without this call the context would not pick up the table name, the jsonb column or the time
    /// conversions.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfiguration(new SchedulerJobEntityConfiguration());
    }
}
