/*
 * EF Core context that exposes the ObneniaItemEntity set. It can be built from injected options,
 * or straight from a connection string, which selects PostgreSQL with lower-case naming; both
 * paths apply ObneniaItemEntityConfiguration.
 */
using Microsoft.EntityFrameworkCore;

namespace CRUD.Models.ObneniaItem
{
    public class ObneniaItemContext : DbContext
    {
        public DbSet<ObneniaItemEntity> ObneniaItemCollection { get; set; }

        public ObneniaItemContext(DbContextOptions<ObneniaItemContext> options) : base(options)
        {
        }

        public ObneniaItemContext(string connection) : base(new DbContextOptionsBuilder<ObneniaItemContext>()
            .UseNpgsql(connection)
            .UseLowerCaseNamingConvention()
            .Options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder
                .ApplyConfiguration(new ObneniaItemEntityConfiguration());
        }
    }
}
