/*
 * Maps attempts to crud_attempt with key column id. Error is stored in a jsonb column, and both
 * timestamps pass through ToUtc on write and again on read.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace CRUD.Models.SchedulerAttempt
{
  public class SchedulerAttemptEntityConfiguration : IEntityTypeConfiguration<SchedulerAttemptEntity>
  {
    public void Configure(EntityTypeBuilder<SchedulerAttemptEntity> builder)
    {
      builder.ToTable("crud_attempt");
      builder.HasKey(x => x.Id);
      builder.Property(x => x.Id).HasColumnName("id");
      // Error is written as indented JSON text and is parsed back into a JObject when it is
      // loaded.
      builder.Property(x => x.Error).HasColumnType("jsonb")
        .HasConversion(v => v.ToIndentedJson(), v => JObject.Parse(v));
      builder.Property(x => x.Started_At)
        .HasConversion(time => time.ToUtc(), time => time.ToUtc());
      builder.Property(x => x.Finished_At)
        .HasConversion(time => time.ToUtc(), time => time.ToUtc());
    }
  }
}
