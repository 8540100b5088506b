/*
 * Declares the System.WFM.API.Remove front method and binds it to an Execute handler that passes
 * the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemWFMAPIRemove {
	public static class SystemWFMAPIRemoveProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.WFM.API.Remove",
			HandlerType = "Execute",
			ProcessName = "System.WFM.API.Remove",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// MethodName is the only field and is required. Its Description text travels
					// in the config alongside it.
					Name = "MethodName",
					Type = "string",
					IsRequired = true,
					Description = "Имя front-метода (API процесса), снимаемого до коммита"
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.WFM.API.Remove")]
	public class SystemWFMAPIRemoveFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemWFMAPIRemoveFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemWFMAPIRemoveProcessConfig.Value) {}
	}
}
