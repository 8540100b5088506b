/*
 * Deletes finished auth invitations through one message command and reports how many were removed.
 * Start goes straight to Purge, which sends Auth.Invite.Purge with an age limit in days. Purge
 * stores the Purged value from the reply in the context and moves to Success, which returns that
 * number. A command error goes to Failed, which returns the current Error.
 */
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
    public class SystemAuthInvitationsCleanupInitObject
    {
        /// <summary>
        /// Null means the 30-day default applied in Purge; zero or a negative value is sent as
        /// given, because only null is replaced.
        /// </summary>
        public int? OlderThanDays { get; set; }
        public JObject Scheduler { get; set; }
    }

    public class SystemAuthInvitationsCleanupContext
    {
        public long Purged { get; set; }
    }

    public class SystemAuthInvitationsCleanupProcessResult
    {
    }

    [ProcessAttribute("System.Auth.Invitations.Cleanup")]
    public class SystemAuthInvitationsCleanup : BaseTypedProcess<SystemAuthInvitationsCleanupInitObject, SystemAuthInvitationsCleanupContext, SystemAuthInvitationsCleanupProcessResult>, IProcessScript
    {
        public SystemAuthInvitationsCleanup(JToken initObject, JObject session) : base(initObject, session) { }
        public override string Layer => "system";

        #region Stages

        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            stage.GetNextStage = () => { return Purge; };
            return stage;
        }

        public EndDefinition Failed()
        {
            EndDefinition stage = new EndDefinition("Failed");
            stage.GetData = (n) => FailedResult(this.Error);
            return stage;
        }

        public EndDefinition Success()
        {
            EndDefinition stage = new EndDefinition("Success");
            stage.GetData = (n) => SuccessResult(new
            {
                Purged = this.Context.Purged
            });
            return stage;
        }

        #endregion

        #region Rabbit

        public CommandDefinition Purge()
        {
            var stage = new CommandDefinition("Удаляем завершённые приглашения", "Auth.Invite.Purge");

            // For example, OlderThanDays = 7 sends 7 and OlderThanDays = null sends 30.
            stage.GetData = (n) => { return new { OlderThanDays = this.InitObject.OlderThanDays ?? 30 }; };
            stage.GetNextStage = () =>
            {
                // The reply must carry a numeric Purged field; a missing or non-numeric value
                // makes this cast throw.
                Context.Purged = (long)this.Result["Purged"];
                return Success;
            };
            stage.GetNextErrorStage = () => { return Failed; };
            return stage;
        }

        #endregion
    }
}
