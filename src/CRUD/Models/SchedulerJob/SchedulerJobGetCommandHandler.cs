/*
 * Exposes the SchedulerJob Get action as the external command SchedulerJobs.Get. Handle validates
 * the command against the model configuration before handing it to the SchedulerJob CRUD service,
 * and the Get argument schema is published with no result schema.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob
{
    [SAL.Abstractions.Command("SchedulerJobs.Get", Exposure.External)]
    public class SchedulerJobGetCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerJobGetCommandHandler(
            ICRUDServiceManager manager) : base(SchedulerJobConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(
            string commandName,
            JObject command,
            SALContext context)
        {
            ValidateCommand("Get", command);

            // The action name is fixed to Get whatever commandName holds, and a null from
            // GetService becomes SALCommandException ModelNotLoaded.
            return await (_manager.GetService("SchedulerJob") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerJob' не загружена в рантайме"))
            .ExecuteAsync("Get", command);
        }
        
        public PropertyConfig[]? GetCommandSchema(string commandName) => CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, "Get");
        public PropertyConfig[]? GetResultSchema(string commandName) => null;
    }
}
