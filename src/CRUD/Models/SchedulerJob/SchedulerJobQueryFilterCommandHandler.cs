/*
 * Exposes filtered SchedulerJob queries as the external command SchedulerJobs.QueryFilter. Each
 * request is validated against the model configuration, then dispatched to the SchedulerJob CRUD
 * service, whose reply carries the matching models and a count. Only an argument schema is
 * published.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob
{
    [SAL.Abstractions.Command("SchedulerJobs.QueryFilter", Exposure.External)]
    public class SchedulerJobQueryFilterCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerJobQueryFilterCommandHandler(
            ICRUDServiceManager manager) : base(SchedulerJobConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(
            string commandName,
            JObject command,
            SALContext context)
        {
            // Checking first means an invalid Filter or Limit is rejected before any service
            // lookup or database work takes place.
            ValidateCommand("QueryFilter", command);

            return await (_manager.GetService("SchedulerJob") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerJob' не загружена в рантайме"))
            .ExecuteAsync("QueryFilter", command);
        }
        
        public PropertyConfig[]? GetCommandSchema(string commandName) => CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, "QueryFilter");
        public PropertyConfig[]? GetResultSchema(string commandName) => null;
    }
}
