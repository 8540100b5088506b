/*
 * Exposes the SchedulerJob QueryFilterFirst action as the external command
 * SchedulerJobs.QueryFilterFirst. Handle validates the command against the model configuration,
 * then routes it to the SchedulerJob CRUD service. The schema methods describe the
 * QueryFilterFirst arguments and return no result schema.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob
{
    [SAL.Abstractions.Command("SchedulerJobs.QueryFilterFirst", Exposure.External)]
    public class SchedulerJobQueryFilterFirstCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerJobQueryFilterFirstCommandHandler(
            ICRUDServiceManager manager) : base(SchedulerJobConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(
            string commandName,
            JObject command,
            SALContext context)
        {
            ValidateCommand("QueryFilterFirst", command);

            // A null service from the manager is turned into SALCommandException ModelNotLoaded;
            // otherwise the fixed action name QueryFilterFirst is dispatched, ignoring
            // commandName.
            return await (_manager.GetService("SchedulerJob") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerJob' не загружена в рантайме"))
            .ExecuteAsync("QueryFilterFirst", command);
        }
        
        public PropertyConfig[]? GetCommandSchema(string commandName) => CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, "QueryFilterFirst");
        public PropertyConfig[]? GetResultSchema(string commandName) => null;
    }
}
