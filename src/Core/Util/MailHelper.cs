using System.Net.Mail;

namespace Core.Util
{
    /// <summary>
    /// One e-mail message. Send goes through the SMTP host of setting "SmtpHost" and does nothing
    /// when that setting is empty.
    /// </summary>
    public class MailHelper
    {
        private readonly string _replyTo;
        private readonly string _from;
        private readonly string _cc;

        public MailHelper(string replyTo, string from, string cc)
        {
            _replyTo = replyTo;
            _from = from;
            _cc = cc;
        }

        public string Subject { get; set; }

        public string To { get; set; }

        public string Body { get; set; }

        public void Send()
        {
            var host = ConfigurationManager.GetAppSetting("SmtpHost");
            if (string.IsNullOrEmpty(host))
            {
                return;
            }

            using (var message = new MailMessage(_from, To, Subject, Body))
            using (var client = new SmtpClient(host))
            {
                if (!string.IsNullOrEmpty(_replyTo))
                {
                    message.ReplyToList.Add(_replyTo);
                }
                if (!string.IsNullOrEmpty(_cc))
                {
                    message.CC.Add(_cc);
                }
                client.Send(message);
            }
        }
    }
}
