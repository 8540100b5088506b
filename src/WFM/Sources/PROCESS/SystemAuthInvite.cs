/*
 * Issues an invitation and mails its registration link. InviteCreate sends Auth.Invite.Create and
 * keeps the reply as Context.Invite. It also builds Context.Url by appending the returned token to
 * RegisterUrl. MailSend then runs the SystemMailSend sub-process with the auth.invite template and
 * stores the returned MailId. Success returns the invite fields, the link and the mail id. A
 * create error goes straight to Failed, while a mail error rewrites the error first because the
 * invitation already exists by then.
 */
using Newtonsoft.Json.Linq;
using System;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
    public class SystemAuthInviteInitObject
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public JArray Roles { get; set; }
        /// <summary>
        /// Zero or a negative value becomes 24 hours in InviteCreate, so 0 sends 24 and 48 sends
        /// 48.
        /// </summary>
        public long TtlHours { get; set; }
        /// <summary>
        /// The link is built as RegisterUrl + "?token=" + Token, so "/register" with token abc
        /// gives "/register?token=abc".
        /// </summary>
        public string RegisterUrl { get; set; }
    }

    public class SystemAuthInviteContext
    {
        /// <summary>
        /// Holds the whole Create reply; MailSend reads ExpiresAt from it, and Success reads Id,
        /// Email and ExpiresAt.
        /// </summary>
        public JObject Invite { get; set; }
        public string Url { get; set; }
        public string MailId { get; set; }
    }

    public class SystemAuthInviteProcessResult
    {
    }

    [ProcessAttribute("System.Auth.Invite")]
    public class SystemAuthInvite : BaseTypedProcess<SystemAuthInviteInitObject, SystemAuthInviteContext, SystemAuthInviteProcessResult>, IProcessScript
    {
        public SystemAuthInvite(JToken initObject, JObject session) : base(initObject, session) { }
        public override string Layer => "system";

        #region Stages

        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            stage.GetNextStage = () => { return InviteCreate; };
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
                Id = this.Context.Invite["Id"],
                Email = this.Context.Invite["Email"],
                ExpiresAt = this.Context.Invite["ExpiresAt"],
                Url = this.Context.Url,
                MailId = this.Context.MailId
            });
            return stage;
        }

        #endregion

        #region Rabbit

        public CommandDefinition InviteCreate()
        {
            var stage = new CommandDefinition("Выдаём приглашение", "Auth.Invite.Create");

            stage.GetData = (n) => {
                return new
                {
                    this.InitObject.Email,
                    this.InitObject.Name,
                    this.InitObject.Roles,
                    TtlHours = this.InitObject.TtlHours > 0 ? this.InitObject.TtlHours : 24L
                };
            };
            stage.GetNextStage = () =>
            {
                // The reply is saved because this.Result holds only the current stage's reply, and
                // MailSend's reply replaces it.
                this.Context.Invite = this.Result.ToObject<JObject>();
                this.Context.Url = $"{this.InitObject.RegisterUrl}?token={(string)this.Result["Token"]}";
                return MailSend;
            };
            stage.GetNextErrorStage = () => { return Failed; };
            return stage;
        }

        #endregion

        #region Sub-processes

        public SubDefinition MailSend()
        {
            var stage = new SubDefinition("Отправляем письмо", typeof(SystemMailSend));

            stage.GetData = (n) => new
            {
                To = this.InitObject.Email,
                Template = "auth.invite",
                Data = new
                {
                    Greeting = string.IsNullOrEmpty(this.InitObject.Name) ? "Здравствуйте" : "Здравствуйте, " + this.InitObject.Name,
                    Url = this.Context.Url,
                    ExpiresAt = (DateTime)this.Context.Invite["ExpiresAt"]
                },
                RenderLayout = true
            };
            stage.GetNextStage = () =>
            {
                this.Context.MailId = (string)this.Result["MailId"];
                return Success;
            };
            stage.GetNextErrorStage = () =>
            {
                // this.Error is read before it is overwritten, so the sub-process error's code and
                // message end up inside the new MailNotSent text. The text also carries the link,
                // so the caller still receives the URL for the invitation that was created.
                this.Error = SAL.Abstractions.SALError.Create("MailNotSent",
                    $"Приглашение выдано, но письмо не отправлено ({this.Error.Code}: {this.Error.Message}). Ссылка: {this.Context.Url}", null, null);
                return Failed;
            };
            return stage;
        }

        #endregion
    }
}
