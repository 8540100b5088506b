/*
 * Sends one mail message. Control runs Start → SettingsGet → Send, then Success or Failed.
 * SettingsGet queries EnvironmentValue records whose Group equals "Mail" and flattens them into
 * Context.Settings. Send passes those settings with the recipient, subject and bodies to
 * MailHelper.SendAsync and stores the returned id in Context.MailId. Success reports that id
 * together with the recipient and the input's MailLogId. A send exception is turned into Error and
 * routes to Failed.
 */
using System;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS
{
    [Process("System.Mail.Execute")]
    public class SystemMailExecute : BaseTypedProcess<SystemMailExecuteInitObject, SystemMailExecuteContext, SystemMailExecuteProcessResult>, IProcessScript
    {
        public SystemMailExecute(JToken initObject, JObject session)
            : base(initObject, session)
        {
            
        }

        public override string Layer => "system";

        public StartDefinition Start()
        {
            var stage = new StartDefinition("Start");

            stage.GetNextStage = () => SettingsGet;
            
            return stage;
        }

        public EndDefinition Failed()
        {
            var stage = new EndDefinition("Failed");

            stage.GetData = stage => FailedResult(Error);

            return stage;
        }

        public EndDefinition Success()
        {
            var stage = new EndDefinition("Success");

            stage.GetData = stage => SuccessResult(new {
                MailId = Context.MailId,
                To = InitObject.To,
                MailLogId = InitObject.MailLogId
            });

            return stage;
        }

        public CRUDDefinition SettingsGet( )
        {
            var stage = new CRUDDefinition("Читаем настройки почты", "EnvironmentValue", "QueryFilter");

            stage.GetData = stage => new {
                Filter = QB.Filter("And", 
                    QB.Condition("string", "Group", "Equal", "Mail")
                )
            };

            stage.GetNextStage = () => {

                // A fresh object is built on each pass. Every record's Name becomes a key holding
                // its Value as a string, and a duplicate Name keeps the last value.
                // Result["Models"] must be an array.
                Context.Settings = new JObject();
                foreach (var setting in (JArray)Result["Models"]) {
                    Context.Settings[(string)setting["Name"]] = (string)setting["Value"];
                }
                
                return Send;
            };
            
            return stage;
        }

        public TransformDefinition Send( )
        {
            var stage = new TransformDefinition("Отправляем письмо провайдеру");

            stage.GetNextStageAsync = async () => {
                try {
                    Context.MailId = await MailHelper.SendAsync(Context.Settings, InitObject.To, InitObject.Subject, InitObject.Html, InitObject.Text);
                } catch (Exception ex) {
                    // The exception message is split at its first colon into a code and a text.
                    // For example, "Timeout: server busy" gives the code "Timeout" and the message
                    // "server busy". With no colon, or a colon at index 0, the code is
                    // "MailSendFailed" and the whole message is kept.
                    var colon = ex.Message.IndexOf(':');
                    var code  = colon > 0 ? ex.Message.Substring(0, colon) : "MailSendFailed";
                    var msg   = colon > 0 ? ex.Message.Substring(colon + 1).Trim() : ex.Message;

                    Error = SAL.Abstractions.SALError.Create(code, msg);

                    return Failed;
                }

                // Reached only when SendAsync completed without throwing.
                return Success;
            };

            return stage;
        }
    }
}
