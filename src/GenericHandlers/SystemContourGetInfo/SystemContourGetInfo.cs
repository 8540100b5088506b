/*
 * Declares the System.Contour.GetInfo front method and binds it to an Execute handler that passes
 * the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using Autofac;

namespace GenericHandlers.SystemContourGetInfo {
	public static class SystemContourGetInfoProcessConfig {
		/// <summary>
		/// No CommandDto is set, so no command fields are declared.
		/// </summary>
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.Contour.GetInfo",
			HandlerType = "Execute",
			ProcessName = "System.Contour.GetInfo",
			SaveManual = true,
			SaveCompleted = true
		};
	}

	[SAL.Abstractions.Command("System.Contour.GetInfo")]
	public class SystemContourGetInfoFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemContourGetInfoFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemContourGetInfoProcessConfig.Value) {}
	}
}
