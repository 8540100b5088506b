/*
 * Declares the System.WFM.API.GetRelatedData front method and binds it to an Execute handler that
 * passes the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemWFMAPIGetRelatedData {
	public static class SystemWFMAPIGetRelatedDataProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.WFM.API.GetRelatedData",
			HandlerType = "Execute",
			ProcessName = "System.WFM.API.GetRelatedData",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// MethodName is the only field; it is required and typed as a plain string.
					Name = "MethodName",
					Type = "string",
					IsRequired = true
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.WFM.API.GetRelatedData")]
	public class SystemWFMAPIGetRelatedDataFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemWFMAPIGetRelatedDataFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemWFMAPIGetRelatedDataProcessConfig.Value) {}
	}
}
