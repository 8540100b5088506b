/*
 * Handles SchedulerJobs.Config by checking the command against the SchedulerJob model's Config
 * rules. It then forwards the command to the runtime SchedulerJob service and returns that
 * service's result.
 */
using System.Threading.Tasks;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.SchedulerJob
{
  [Command("SchedulerJobs.Config")]
  public class SchedulerJobConfigCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
  {
    private readonly ICRUDServiceManager _manager;

    public SchedulerJobConfigCommandHandler(ICRUDServiceManager manager) : base(SchedulerJobConfig.Value)
    {
      _manager = manager;
    }

    public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
    {
      ValidateCommand("Config", command);

      // Validation runs first, so a malformed command fails even when the model is not loaded. A
      // missing service raises ModelNotLoaded.
      var service = _manager.GetService("SchedulerJob")
        ?? throw new SALCommandException("ModelNotLoaded",
          "CRUD-модель 'SchedulerJob' не загружена в рантайме");

      return await service.ExecuteAsync("Config", command);
    }

    public PropertyConfig[] GetCommandSchema(string commandName) =>
      CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, "Config");

    /// <summary>
    /// Returns null, so this command publishes an input schema only.
    /// </summary>
    public PropertyConfig[] GetResultSchema(string commandName) => null;
  }
}
