/*
 * Declares the System.Scheduler.Jobs.Seed front method and binds it to an Execute handler that
 * passes the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemSchedulerJobsSeed {
	public static class SystemSchedulerJobsSeedProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.Scheduler.Jobs.Seed",
			HandlerType = "Execute",
			ProcessName = "System.Scheduler.Jobs.Seed",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// The single field, Overwrite, is a plain "bool" and is not marked required.
					Name = "Overwrite",
					Type = "bool"
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.Scheduler.Jobs.Seed")]
	public class SystemSchedulerJobsSeedFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemSchedulerJobsSeedFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemSchedulerJobsSeedProcessConfig.Value) {}
	}
}
