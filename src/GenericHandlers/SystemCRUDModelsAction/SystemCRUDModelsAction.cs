/*
 * Declares the System.CRUD.Models.Action front method and binds it to an Execute handler. The
 * handler's constructor passes the Autofac scope and this static config to
 * BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemCRUDModelsAction {
	public static class SystemCRUDModelsActionProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.CRUD.Models.Action",
			HandlerType = "Execute",
			ProcessName = "System.CRUD.Models.Action",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// All three fields are required. Data is typed "JObject" and its inner shape
					// is not broken down here.
					Name = "Model",
					Type = "string",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Action",
					Type = "string",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Data",
					Type = "JObject",
					IsRequired = true
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.CRUD.Models.Action")]
	public class SystemCRUDModelsActionFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemCRUDModelsActionFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemCRUDModelsActionProcessConfig.Value) {}
	}
}
