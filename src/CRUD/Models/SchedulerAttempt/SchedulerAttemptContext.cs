/*
 * EF Core context over attempt rows stored in PostgreSQL. Its column mapping comes from
 * SchedulerAttemptEntityConfiguration when the model is built.
 */
using Microsoft.EntityFrameworkCore;

namespace CRUD.Models.SchedulerAttempt
{
  public class SchedulerAttemptContext : DbContext
  {
    public DbSet<SchedulerAttemptEntity> SchedulerAttemptCollection { get; set; }

    public SchedulerAttemptContext(DbContextOptions<SchedulerAttemptContext> options) : base(options)
    {
    }

    /// <summary>
    /// The repository uses this constructor. The lower-case naming convention turns members such as
    /// Run_Id into lower-case column names.
    /// </summary>
    public SchedulerAttemptContext(string connection) : base(
      new DbContextOptionsBuilder<SchedulerAttemptContext>()
        .UseNpgsql(connection)
        .UseLowerCaseNamingConvention()
        .Options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      modelBuilder
        .ApplyConfiguration(new SchedulerAttemptEntityConfiguration());
    }
  }
}
