/*
 * Sends one mail built from a named MailTemplate and records it in MailLog. TemplateGet loads the
 * template by Name, and Render fills its Subject, Html and Text from Data. LogAdd writes a queued
 * log row, Execute runs System.Mail.Execute as a sub-process, and LogSent or LogFailed then
 * updates that row. The log Id, the rendered texts and the send's outcome travel between stages in
 * Context. A failed send still finishes its log update before the process ends in Failed with the
 * send's own code and message.
 */
using System;
using CRUD.Models.MailTemplate;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS
{
    /// <summary>
    /// Sends one mail from a template: the template is rendered with Data, logged as queued, sent
    /// through System.Mail.Execute, and the log is then marked sent or failed.
    /// </summary>
    [Process("System.Mail.Send")]
    public class SystemMailSend : BaseTypedProcess<SystemMailSendInitObject, SystemMailSendContext, SystemMailSendProcessResult>, IProcessScript
    {
        public SystemMailSend(JToken initObject, JObject session)
            : base(initObject, session)
        {
            
        }

        public override string Layer => "system";

        public StartDefinition Start()
        {
            var stage = new StartDefinition("Start");

            stage.GetNextStage = () => TemplateGet;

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

            // Reports the id returned by System.Mail.Execute and the Id of the log row.
            stage.GetData = stage => SuccessResult(new {
                MailId = Context.MailId,
                MailLogId = Context.MailLogId
            });

            return stage;
        }

        public CRUDDefinition TemplateGet()
        {
            var stage = new CRUDDefinition("Читаем шаблон письма", "MailTemplate", "QueryFilterSingle");

            // An exact Equal match on Name; QueryFilterSingle returns a single Model, which is
            // JSON null when nothing matches.
            stage.GetData = stage => new {
                Filter = QB.Filter("And",
                    QB.Condition("string", "Name", "Equal", InitObject.Template)
                )
            };

            stage.GetNextStage = () => {

                // A template that is not there ends the send before anything is logged.
                if (Result["Model"].Type == JTokenType.Null) {
                    Error = SAL.Abstractions.SALError.Create("TemplateNotFound", $"Шаблон письма '{InitObject.Template}' не найден");
                    return Failed;
                }

                // Converted to MailTemplateEntity so that Render can read Subject, Html and Text
                // as typed properties.
                Context.Template = Result["Model"].ToObject<MailTemplateEntity>();

                return Render;
            };

            return stage;
        }

        public TransformDefinition Render()
        {
            var stage = new TransformDefinition("Подставляем данные в шаблон");

            stage.GetNextStage = () => {

                // Each of the three parts is filled separately from the same Data. For example,
                // the Subject "Order {{No}}" with Data {"No": 42} becomes "Order 42".
                Context.Subject = Fill(Context.Template.Subject, InitObject.Data);
                Context.Html = Fill(Context.Template.Html, InitObject.Data);
                Context.Text = Fill(Context.Template.Text, InitObject.Data);

                return LogAdd;
            };

            return stage;
        }

        public CRUDDefinition LogAdd()
        {
            var stage = new CRUDDefinition("Записываем письмо в журнал", "MailLog", "Add");

            // The row is written before sending, so there is a log Id to pass on and a row to mark
            // even when the send fails.
            stage.GetData = stage => new {
                To = InitObject.To,
                Subject = Context.Subject,
                Status = "queued",
                CreatedAt = DateTime.UtcNow
            };

            stage.GetNextStage = () => {

                // Kept for the sub-process data and for both Update stages that follow.
                Context.MailLogId = (long)Result["Model"]["Id"];

                return Execute;
            };

            return stage;
        }

        public SubDefinition Execute()
        {
            var stage = new SubDefinition("Отправляем письмо", typeof(SystemMailExecute));

            // The sub-process gets the rendered texts and the log Id, not the template or Data.
            stage.GetData = stage => new {
                To = InitObject.To,
                Subject = Context.Subject,
                Html = Context.Html,
                Text = Context.Text,
                MailLogId = Context.MailLogId
            };

            stage.GetNextStage = () => {

                Context.Waited = true;
                // Taken from the sub-process's success data and then stored on the log row by
                // LogSent.
                Context.MailId = (string)Result["MailId"];

                return LogSent;
            };

            // The send's code and message are kept for the log and for the process's own error.
            stage.GetNextErrorStage = () => {

                Context.Waited = true;
                Context.FailCode = Error.Code;
                Context.FailMessage = Error.Message;

                return LogFailed;
            };

            return stage;
        }

        public CRUDDefinition LogSent()
        {
            var stage = new CRUDDefinition("Отмечаем письмо отправленным", "MailLog", "Update");

            // SentAt is taken in UTC when this stage builds its data, after the sub-process has
            // returned.
            stage.GetData = stage => new {
                Model = new {
                    Id = Context.MailLogId,
                    Status = "sent",
                    MailId = Context.MailId,
                    SentAt = DateTime.UtcNow
                }
            };

            stage.GetNextStage = () => Success;

            return stage;
        }

        public CRUDDefinition LogFailed()
        {
            var stage = new CRUDDefinition("Отмечаем ошибку отправки", "MailLog", "Update");

            // Only the message goes on the log row; the code stays in Context for the error set
            // below.
            stage.GetData = stage => new {
                Model = new {
                    Id = Context.MailLogId,
                    Status = "failed",
                    Error = Context.FailMessage
                }
            };

            stage.GetNextStage = () => {

                // Rebuilt from Context so that Failed reports the send's code and message, which
                // were saved before this log update ran.
                Error = SAL.Abstractions.SALError.Create(Context.FailCode, Context.FailMessage);

                return Failed;
            };

            return stage;
        }

        /// <summary>
        /// Replaces each {{Key}} with the value of Data's Key; a null value gives an empty text.
        /// </summary>
        internal static string Fill(string text, JObject data)
        {
            // A null text or null data returns the text unchanged, so a template without a Text
            // part renders as null.
            if (text == null || data == null) return text;

            // Data keys with no matching placeholder change nothing, and placeholders with no
            // matching key stay in the text as written. The match is ordinal and case-sensitive.
            foreach (var property in data.Properties()) {
                // Other token types use JToken.ToString: a number is inserted as its digits, a
                // string without quotes, and an object as indented JSON.
                text = text.Replace("{{" + property.Name + "}}", property.Value.Type == JTokenType.Null ? "" : property.Value.ToString());
            }

            return text;
        }
    }
}
