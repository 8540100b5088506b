using Npgsql;
using Microsoft.EntityFrameworkCore;
using NpgsqlTypes;

namespace CRUD.Models.SchedulerRun;

/// <summary>
/// Provides access to the PostgreSQL database for the SchedulerRun model.
/// </summary>
public class SchedulerRunContext : DbContext
{
    /// <summary>
    /// Gets or sets the collection of SchedulerRun entities in the database.
    /// </summary>
    public DbSet<SchedulerRunEntity> SchedulerRunCollection { get; set; }
    
    /// <summary>
    /// Initializes a new instance of the SchedulerRunContext class.
    /// </summary>
    /// <param name="options">The options to be used by the DbContext.</param>
    public SchedulerRunContext(DbContextOptions<SchedulerRunContext> options) :
        base(options)
    {}

    /// <summary>
    /// Initializes a new instance of the SchedulerRunContext class.
    /// </summary>
    /// <param name="connection">The connection string to be used by the DbContext.</param>
    public SchedulerRunContext(string connection) :
        base(new DbContextOptionsBuilder<SchedulerRunContext>().UseNpgsql(connection).UseLowerCaseNamingConvention().Options)
    {}
    
    /// <summary>
    /// Configures the model that was discovered by convention from the PostgreSQL database.
    /// </summary>
    /// <param name="modelBuilder">The builder being used to construct the model for this context.</param>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // All table, key, jsonb and UTC mappings live in SchedulerRunEntityConfiguration, so both
        // constructors get the same model.
        modelBuilder.ApplyConfiguration(new SchedulerRunEntityConfiguration());
    }
}
