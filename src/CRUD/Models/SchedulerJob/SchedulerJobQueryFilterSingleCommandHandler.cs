/*
 * Exposes the SchedulerJob QueryFilterSingle action as the external command
 * SchedulerJobs.QueryFilterSingle. Handle validates the command against the model configuration
 * and passes it on to the SchedulerJob CRUD service. The QueryFilterSingle argument schema is
 * published, and the result schema is null.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob
{
    [SAL.Abstractions.Command("SchedulerJobs.QueryFilterSingle", Exposure.External)]
    public class SchedulerJobQueryFilterSingleCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerJobQueryFilterSingleCommandHandler(
            ICRUDServiceManager manager) : base(SchedulerJobConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(
            string commandName,
            JObject command,
            SALContext context)
        {
            ValidateCommand("QueryFilterSingle", command);

            // The executor receives the fixed name QueryFilterSingle rather than commandName; a
            // missing service throws ModelNotLoaded before anything is dispatched.
            return await (_manager.GetService("SchedulerJob") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerJob' не загружена в рантайме"))
            .ExecuteAsync("QueryFilterSingle", command);
        }
        
        public PropertyConfig[]? GetCommandSchema(string commandName) => CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, "QueryFilterSingle");
        public PropertyConfig[]? GetResultSchema(string commandName) => null;
    }
}
