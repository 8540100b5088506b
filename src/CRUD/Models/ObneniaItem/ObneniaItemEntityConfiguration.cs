/*
 * Maps ObneniaItemEntity to the obnenia_items table, keyed by Id in column id, and passes
 * CreatedAt through ToUtc both when writing to and when reading from the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SAL.Abstractions;

namespace CRUD.Models.ObneniaItem
{
    public class ObneniaItemEntityConfiguration : IEntityTypeConfiguration<ObneniaItemEntity>
    {
        public void Configure(EntityTypeBuilder<ObneniaItemEntity> builder)
        {
            builder.ToTable("obnenia_items");
            builder.HasKey(x => x.Id);
                
            builder.Property(x => x.Id).HasColumnName("id");
            builder.Property(x => x.CreatedAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
        }
    }
}
