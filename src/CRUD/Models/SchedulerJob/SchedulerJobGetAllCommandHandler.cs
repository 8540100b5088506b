/*
 * Exposes the SchedulerJob GetAll action as the external command SchedulerJobs.GetAll. Handle
 * validates the raw JSON against the model configuration, then forwards it to the CRUD service
 * registered under SchedulerJob. The schema methods publish the GetAll argument schema and no
 * result schema.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob
{
    [SAL.Abstractions.Command("SchedulerJobs.GetAll", Exposure.External)]
    public class SchedulerJobGetAllCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerJobGetAllCommandHandler(
            ICRUDServiceManager manager) : base(SchedulerJobConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(
            string commandName,
            JObject command,
            SALContext context)
        {
            // Validation runs before the service lookup, so a malformed command fails even when
            // the model is not loaded; a missing service throws ModelNotLoaded.
            ValidateCommand("GetAll", command);

            return await (_manager.GetService("SchedulerJob") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerJob' не загружена в рантайме"))
            .ExecuteAsync("GetAll", command);
        }
        
        public PropertyConfig[]? GetCommandSchema(string commandName) => CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, "GetAll");
        public PropertyConfig[]? GetResultSchema(string commandName) => null;
    }
}
