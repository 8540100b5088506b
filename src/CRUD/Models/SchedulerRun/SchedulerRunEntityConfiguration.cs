/*
 * Maps SchedulerRunEntity onto the crud_run table for EF Core, and SchedulerRunContext applies it
 * when building its model. Configure names the key column, stores the two JObject properties as
 * jsonb text, and passes the three timestamps through ToUtc.
 */
using CRUD.Core.Implementations;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace CRUD.Models.SchedulerRun;

/// <summary>
/// Provides configuration for entityframework's conventions for the SchedulerRunEntity.
/// </summary>
public class SchedulerRunEntityConfiguration : IEntityTypeConfiguration<SchedulerRunEntity>
{
    /// <summary>
    /// Configure entityframework's conventions for the SchedulerRunEntity.
    /// </summary>
    /// <param name="builder">The builder being used to configure the SchedulerRunEntity.</param>
    public void Configure(EntityTypeBuilder<SchedulerRunEntity> builder)
    {
        // Matches the Table value in SchedulerRunConfig; keep the two in step.
        builder.ToTable("crud_run");

        builder.HasKey(x => x.Id);

        builder.Property(x => x.Id)
            .HasColumnName("id");
        
        // Saved as indented JSON text into a jsonb column and parsed back into a JObject on load;
        // Result below uses the same pair.
        builder.Property(x => x.Last_Error)
            .HasColumnType("jsonb")
            .HasConversion(
                v => v.ToIndentedJson(), 
                v => JObject.Parse(v));
        
        builder.Property(x => x.Result)
            .HasColumnType("jsonb")
            .HasConversion(
                v => v.ToIndentedJson(), 
                v => JObject.Parse(v));
        
        // ToUtc runs on both save and load, so the timestamp goes through it in each direction.
        builder.Property(x => x.Scheduled_At)
            .HasConversion(
                time => time.ToUtc(), 
                time => time.ToUtc());
        
        builder.Property(x => x.Started_At)
            .HasConversion(
                time => time.ToUtc(), 
                time => time.ToUtc());
        
        builder.Property(x => x.Finished_At)
            .HasConversion(
                time => time.ToUtc(), 
                time => time.ToUtc());
    }
}
