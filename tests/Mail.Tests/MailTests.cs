using Mail.Protocol.Mapi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Mail.Tests
{
    /// <summary>
    /// The jobs as the host runs them, through the real MapiProtocol and the stand-ins for
    /// MAPI32.DLL and ClrLib. One class, so that the tests, which share MAPI_OUTBOX, run one at a
    /// time.
    /// </summary>
    public class MailTests
    {
        [Fact]
        public void SendMailDirect_SendsAtOnceWithTheExistingAttachmentOnly()
        {
            string outbox = NewOutbox();
            string attachment = Path.GetTempFileName();
            using (var plugin = new MailPlugin())
            {
                plugin.SendMailDirect("ann@example.com", "Report", "See attached.", new List<string> { attachment, attachment + ".missing" });
            }
            Assert.Equal(string.Format("To: ann@example.com\nSubject: Report\nAttachment: {0}\nDialog: no\n\nSee attached.\n", attachment),
                Assert.Single(Mails(outbox)));
        }

        [Fact]
        public void SendMailPopup_AsksForTheComposeWindow()
        {
            string outbox = NewOutbox();
            using (var plugin = new MailPlugin())
            {
                plugin.SendMailPopup("ann@example.com", "Hello", "Body", null);
            }
            Assert.Equal("To: ann@example.com\nSubject: Hello\nDialog: yes\n\nBody\n", Assert.Single(Mails(outbox)));
        }

        [Fact]
        public void GetError_NamesAnUnknownCode()
        {
            Assert.Contains("7", new MapiProtocol(null).GetError(7));
            Assert.Contains("99", new MapiProtocol(null).GetError(99));
        }

        /// <summary>
        /// Points the MAPI32.DLL stand-in at a new, empty folder.
        /// </summary>
        private static string NewOutbox()
        {
            string outbox = Path.Combine(Path.GetTempPath(), "outbox-" + Guid.NewGuid());
            Directory.CreateDirectory(outbox);
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
            return outbox;
        }

        private static string[] Mails(string outbox)
        {
            return Directory.GetFiles(outbox).Select(File.ReadAllText).ToArray();
        }
    }
}
