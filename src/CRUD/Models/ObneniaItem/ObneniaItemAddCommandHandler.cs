using CRUD.Core.Definitions;
using CRUD.Core.Syntax.Common;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;
using System.Threading.Tasks;

namespace CRUD.Models.ObneniaItem
{
    /// <summary>
    /// Entry point for ObneniaItems.Add; it forwards to the service registered as ObneniaItem rather
    /// than calling the repository directly.
    /// </summary>
    [Command("ObneniaItems.Add")]
    public class ObneniaItemAddCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public ObneniaItemAddCommandHandler(ICRUDServiceManager manager)
            : base(ObneniaItemConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Fails with ModelNotLoaded when no ObneniaItem service is registered at runtime.
            var service = _manager.GetService("ObneniaItem") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'ObneniaItem' не загружена в рантайме");
            return await service.ExecuteAsync("Add", command);
        }

        /// <summary>
        /// The command schema is built from the Add rules in the model config.
        /// </summary>
        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Add");
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }
}
