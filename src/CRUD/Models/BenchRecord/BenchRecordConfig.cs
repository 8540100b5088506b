/*
 * Describes the BenchRecord model as data: its table, a long key named Id, the DapperSimple
 * storage kind, six typed properties with their required flags, and the ten handler names the
 * model offers. BenchRecordRepository passes Value to its base constructor, so the repository's
 * base class is built from this single description.
 */
using CRUD.Core.Settings;
using SAL.Schema;

namespace CRUD.Models.BenchRecord
{
    public static class BenchRecordConfig
    {
        /// <summary>
        /// One instance, created when the class is first used and shared by every reader of
        /// BenchRecordConfig.Value.
        /// </summary>
        public static readonly ModelConfig Value = new ModelConfig()
        {
            Name = "BenchRecord",
            Table = "system.bench_record",
            ServiceType = "BenchRecords",
            KeyName = "Id",
            KeyType = "long",
            Type = "DapperSimple",
            Properties =
            [
                new PropertyConfig()
                {
                    // Id is not in this list; the key is described only through KeyName and
                    // KeyType above.
                    Name = "Tag",
                    Type = "string",
                    IsRequired = true
                },
                new PropertyConfig()
                {
                    Name = "Seq",
                    Type = "long",
                    IsRequired = true
                },
                new PropertyConfig()
                {
                    Name = "Payload",
                    Type = "string"
                },
                new PropertyConfig()
                {
                    Name = "Touched",
                    Type = "int",
                    IsRequired = true
                },
                new PropertyConfig()
                {
                    Name = "CreatedAt",
                    Type = "DateTime?"
                },
                new PropertyConfig()
                {
                    Name = "UpdatedAt",
                    Type = "DateTime?"
                }
            ],
            Handlers =
            [
                "Add",
                "Get",
                "GetAll",
                "QueryFilter",
                "QueryFilterFirst",
                "QueryFilterSingle",
                "Update",
                "Delete",
                "DeleteAll",
                "Config"
            ],
        };
    }
}
