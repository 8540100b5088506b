/*
 * Defines the input, working state and empty result of the System.Mail.Execute process.
 */
using Newtonsoft.Json.Linq;

namespace WFM.Sources.PROCESS
{
    public class SystemMailExecuteInitObject
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Html { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Passed through unchanged into the Success output.
        /// </summary>
        public long MailLogId { get; set; }
        public JObject Scheduler { get; set; }
    }

    public class SystemMailExecuteContext
    {
        /// <summary>
        /// Filled by SettingsGet as a name-to-string map and passed whole to MailHelper.SendAsync.
        /// </summary>
        public JObject Settings { get; set; }
        /// <summary>
        /// Identifier returned by MailHelper.SendAsync and reported on Success.
        /// </summary>
        public string MailId { get; set; }
    }

    public class SystemMailExecuteProcessResult
    {
    }
}
