/*
 * Describes the System.Auth.Invite front method as data and ties it to an Execute handler that
 * adds no code of its own. The handler's constructor passes the Autofac scope and this one static
 * config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemAuthInvite {
	public static class SystemAuthInviteProcessConfig {
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.Auth.Invite",
			HandlerType = "Execute",
			ProcessName = "System.Auth.Invite",
			SaveManual = true,
			SaveCompleted = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// Only Email and RegisterUrl carry IsRequired. Types are given as name strings
					// such as "string[]" and "long", not as CLR types.
					Name = "Email",
					Type = "string",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Name",
					Type = "string"
				},
				new PropertyConfig() {
					Name = "Roles",
					Type = "string[]"
				},
				new PropertyConfig() {
					Name = "TtlHours",
					Type = "long"
				},
				new PropertyConfig() {
					Name = "RegisterUrl",
					Type = "string",
					IsRequired = true
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.Auth.Invite")]
	public class SystemAuthInviteFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemAuthInviteFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemAuthInviteProcessConfig.Value) {}
	}
}
