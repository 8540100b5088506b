/*
 * Describes the ObneniaItem model as data: its table, a key Id of type long, four fields with
 * their types, and the fourteen command names it allows.
 */
using CRUD.Core.Settings;
using SAL.Schema;

namespace CRUD.Models.ObneniaItem
{
    /// <summary>
    /// Handlers lists every case of ObneniaItemCRUDCommandExecutor.ExecuteAsync, which validates
    /// each command against this config before dispatch.
    /// </summary>
    public static class ObneniaItemConfig
    {
        /// <summary>
        /// Only Name is required. Priority is an int and CreatedAt a nullable DateTime. Table
        /// carries no schema prefix, unlike the system.* tables of the CmdTesterCase and
        /// EnvironmentValue models.
        /// </summary>
        public static readonly ModelConfig Value = new ModelConfig()
        {
            Name = "ObneniaItem",
            Table = "obnenia_items",
            ServiceType = "ObneniaItems",
            KeyName = "Id",
            KeyType = "long",
            Type = "DapperSimple",
            Properties = new[]
            {
                new PropertyConfig() { Name = "Name", Type = "string", IsRequired = true },
                new PropertyConfig() { Name = "Comment", Type = "string" },
                new PropertyConfig() { Name = "Priority", Type = "int" },
                new PropertyConfig() { Name = "CreatedAt", Type = "DateTime?" }
            },
            Handlers = new[] { "Add", "AddList", "Delete", "DeleteAll", "DeleteList", "Get", "GetAll", "GetList", "QueryFilter", "QueryFilterFirst", "QueryFilterSingle", "Update", "UpdateList", "Config" }
        };
    }
}
