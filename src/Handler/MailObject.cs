/*
 * Holds the address, subject, body and attachment paths for one mail. Both constructors turn null
 * text into empty strings and ensure a non-null attachment list, while CC and BCC start as null
 * and are set only afterwards.
 */
using System.Collections.Generic;

namespace Mail.Handler
{
    public class MailObject
    {
        public MailObject(
            string emailAddress = "",
            string subject = "",
            string body = "",
            string attachement = null)
        {
            EmailAddress = emailAddress ?? "";
            Subject = subject ?? "";
            Body = body ?? "";
            Attachements = new List<string>();
            if (attachement != null)
            {
                Attachements.Add(attachement);
            }
        }
        public MailObject(
            string emailAddress = "",
            string subject = "",
            string body = "",
            IList<string> attachements = null)
        {
            EmailAddress = emailAddress ?? "";
            Subject = subject ?? "";
            Body = body ?? "";
            // A supplied list is stored as given, not copied, so later changes to it show up in
            // the mail.
            Attachements = attachements ?? new List<string>();
        }

        public string EmailAddress { get; private set; }

        public string CCEmailAddress { get; set; }
        public string BCCEmailAddress { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public IList<string> Attachements { get; private set; }
    }
}
