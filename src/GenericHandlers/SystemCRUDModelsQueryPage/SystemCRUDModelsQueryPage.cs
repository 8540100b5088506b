/*
 * Declares the System.CRUD.Models.QueryPage front method with six command fields and binds it to
 * an Execute handler. The handler passes the Autofac scope and this static config to
 * BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemCRUDModelsQueryPage {
	public static class SystemCRUDModelsQueryPageProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.CRUD.Models.QueryPage",
			HandlerType = "Execute",
			ProcessName = "System.CRUD.Models.QueryPage",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// No field here sets IsRequired, Model included. Limit and Offset are typed
					// "int?", a nullable int, and the rest are strings.
					Name = "Model",
					Type = "string"
				},
				new PropertyConfig() {
					Name = "Limit",
					Type = "int?"
				},
				new PropertyConfig() {
					Name = "Offset",
					Type = "int?"
				},
				new PropertyConfig() {
					Name = "Search",
					Type = "string"
				},
				new PropertyConfig() {
					Name = "SortCol",
					Type = "string"
				},
				new PropertyConfig() {
					Name = "SortDir",
					Type = "string"
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.CRUD.Models.QueryPage")]
	public class SystemCRUDModelsQueryPageFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemCRUDModelsQueryPageFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemCRUDModelsQueryPageProcessConfig.Value) {}
	}
}
