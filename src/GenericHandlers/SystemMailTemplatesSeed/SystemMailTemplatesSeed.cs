/*
 * Declares the System.Mail.Templates.Seed front method and binds it to an Execute handler that
 * passes the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemMailTemplatesSeed {
	public static class SystemMailTemplatesSeedProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.Mail.Templates.Seed",
			HandlerType = "Execute",
			ProcessName = "System.Mail.Templates.Seed",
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

	[SAL.Abstractions.Command("System.Mail.Templates.Seed")]
	public class SystemMailTemplatesSeedFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemMailTemplatesSeedFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemMailTemplatesSeedProcessConfig.Value) {}
	}
}
