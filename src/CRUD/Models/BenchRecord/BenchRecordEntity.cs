/*
 * Maps bench records between JSON objects, an entity class and the system.bench_record table in
 * PostgreSQL. BenchRecordRepository gives its base class an Npgsql connection, an EF Core context
 * on the same connection string, and the conversions from JObject to entity and back. The context
 * applies BenchRecordEntityConfiguration, which sets the table, the key, the time conversions and
 * a unique index on Tag and Seq.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SAL.Abstractions;
using System;
using System.Linq;

namespace CRUD.Models.BenchRecord
{
    public class BenchRecordEntity : IEntity<long>
    {
        public long Id { get; set; }
        public string Tag { get; set; }
        public long Seq { get; set; }
        public string Payload { get; set; }
        public int Touched { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    public class BenchRecordEntityConfiguration : IEntityTypeConfiguration<BenchRecordEntity>
    {
        public void Configure(EntityTypeBuilder<BenchRecordEntity> builder)
        {
            builder.ToTable("bench_record", "system");

            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id).HasColumnName("id");
            // The same ToUtc call runs on write and on read, so values pass through one conversion
            // in both directions.
            builder.Property(x => x.CreatedAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
            builder.Property(x => x.UpdatedAt).HasConversion(time => time.ToUtc(), time => time.ToUtc());
            // Declares a unique index, so where it exists in the database a second row with Tag
            // "a" and Seq 1 is rejected.
            builder.HasIndex(x => new { x.Tag, x.Seq }).IsUnique().HasDatabaseName("ux_system_bench_record_tag_seq");
        }
    }

    public class BenchRecordContext : DbContext
    {
        public DbSet<BenchRecordEntity> BenchRecordCollection { get; set; }

        public BenchRecordContext(DbContextOptions<BenchRecordContext> options) : base(options)
        {
        }

        /// <summary>
        /// Builds its own Npgsql options with lower-case naming, so property names map to
        /// lower-case column names. Id is mapped to "id" explicitly as well.
        /// </summary>
        public BenchRecordContext(string connection) : base(new DbContextOptionsBuilder<BenchRecordContext>().UseNpgsql(connection).UseLowerCaseNamingConvention().Options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new BenchRecordEntityConfiguration());
        }
    }

    public class BenchRecordRepository : BaseCRUDDapperSimpleRepository<BenchRecordEntity, long>
    {
        private readonly string _connection;

        public BenchRecordRepository(string connection) : base(BenchRecordConfig.Value)
        {
            // The adjusted string is kept once and used by both CreateConnection and
            // CreateContext, so every new connection and context gets the same settings.
            _connection = connection.WithErrorDetail();
        }

        public override Npgsql.NpgsqlConnection CreateConnection()
        {
            return new Npgsql.NpgsqlConnection(_connection);
        }

        public override DbContext CreateContext()
        {
            return new BenchRecordContext(_connection);
        }

        protected override BenchRecordEntity CreateEntity(Newtonsoft.Json.Linq.JObject model)
        {
            // Id is not read from the model, so a new entity keeps Id 0 here. A key missing from
            // the JSON gives the type's default, such as Seq 0.
            return new BenchRecordEntity()
            {
                Tag = model.Value<string>("Tag"),
                Seq = model.Value<long>("Seq"),
                Payload = model.Value<string>("Payload"),
                Touched = model.Value<int>("Touched"),
                CreatedAt = model.Value<DateTime?>("CreatedAt"),
                UpdatedAt = model.Value<DateTime?>("UpdatedAt")
            };
        }

        protected override BenchRecordEntity UpdateEntity(Newtonsoft.Json.Linq.JObject model, BenchRecordEntity entity)
        {
            // Only keys present in the JSON overwrite fields: {"Touched": 3} changes Touched
            // alone, while {"Payload": null} clears Payload.
            if (model.ContainsKey("Tag")) entity.Tag = model.Value<string>("Tag");
            if (model.ContainsKey("Seq")) entity.Seq = model.Value<long>("Seq");
            if (model.ContainsKey("Payload")) entity.Payload = model.Value<string>("Payload");
            if (model.ContainsKey("Touched")) entity.Touched = model.Value<int>("Touched");
            if (model.ContainsKey("CreatedAt")) entity.CreatedAt = model.Value<DateTime?>("CreatedAt");
            if (model.ContainsKey("UpdatedAt")) entity.UpdatedAt = model.Value<DateTime?>("UpdatedAt");

            return entity;
        }

        protected override BenchRecordEntity[] UpdateEntities(Newtonsoft.Json.Linq.JObject[] models, BenchRecordEntity[] entities)
        {
            foreach (var entity in entities)
            {
                // Pairs each entity with the first model whose Id equals its own; later models
                // with the same Id are ignored. Entities are changed in place and the same array
                // is returned.
                var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id);
                UpdateEntity(model, entity);
            }

            return entities;
        }

        protected override Newtonsoft.Json.Linq.JObject ToModel(BenchRecordEntity entity, string[] returnProperties)
        {
            var model = new Newtonsoft.Json.Linq.JObject();
            // A null returnProperties yields all seven fields; otherwise only exactly matching
            // names, such as ["Id", "Tag"], reach the result.
            if (returnProperties == null || returnProperties.Contains("Id")) model["Id"] = entity.Id;
            if (returnProperties == null || returnProperties.Contains("Tag")) model["Tag"] = entity.Tag;
            if (returnProperties == null || returnProperties.Contains("Seq")) model["Seq"] = entity.Seq;
            if (returnProperties == null || returnProperties.Contains("Payload")) model["Payload"] = entity.Payload;
            if (returnProperties == null || returnProperties.Contains("Touched")) model["Touched"] = entity.Touched;
            if (returnProperties == null || returnProperties.Contains("CreatedAt")) model["CreatedAt"] = entity.CreatedAt;
            if (returnProperties == null || returnProperties.Contains("UpdatedAt")) model["UpdatedAt"] = entity.UpdatedAt;

            return model;
        }
    }
}
