/*
 * Declares the input, working state and empty result types for a System.Mail.Send process. The
 * input carries the recipient, a template name, data, an optional wait flag and a retry object.
 * The context holds the template entity, subject and bodies, log and run ids, the mail id, a
 * waited flag and failure details.
 */
using CRUD.Models.MailTemplate;
using Newtonsoft.Json.Linq;

namespace WFM.Sources.PROCESS
{
    public class SystemMailSendInitObject
    {
        public string To { get; set; }
        public string Template { get; set; }
        public JObject Data { get; set; }
        /// <summary>
        /// Nullable, so an absent value stays distinct from false.
        /// </summary>
        public bool? Wait { get; set; }
        public JObject Retry { get; set; }
    }

    public class SystemMailSendContext
    {
        public MailTemplateEntity Template { get; set; }
        public string Subject { get; set; }
        public string Html { get; set; }
        public string Text { get; set; }
        public long MailLogId { get; set; }
        public long RunId { get; set; }
        public string MailId { get; set; }
        public bool Waited { get; set; }
        public string FailCode { get; set; }
        public string FailMessage { get; set; }
    }

    public class SystemMailSendProcessResult
    {
    }
}
