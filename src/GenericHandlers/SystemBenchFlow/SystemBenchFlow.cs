/*
 * Declares the System.Bench.Flow front method and its three command fields. It binds the method to
 * an Execute handler that passes the Autofac scope and this static config to
 * BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemBenchFlow {
	public static class SystemBenchFlowProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.Bench.Flow",
			HandlerType = "Execute",
			ProcessName = "System.Bench.Flow",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// Tag and Seq are required, with Seq typed "long"; Payload is optional.
					Name = "Tag",
					Type = "string",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Seq",
					Type = "long",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Payload",
					Type = "string"
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.Bench.Flow")]
	public class SystemBenchFlowFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemBenchFlowFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemBenchFlowProcessConfig.Value) {}
	}
}
