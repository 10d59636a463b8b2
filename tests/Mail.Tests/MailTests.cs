/*
 * Runs the plug-in and the handler end to end and checks what lands on disk. Each test points
 * MAPI_OUTBOX at a fresh folder, sends, and compares the text of every mail file that the loaded
 * MAPI32.DLL wrote there. Log checks read only what was appended to the shared log after a
 * recorded length, and a timer catches message boxes and collects their text.
 */
using Mail.Handler;
using Mail.Protocol.Mapi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Mail.Tests
{
    /// <summary>
    /// The jobs as the host runs them, through the real MapiProtocol and the stand-ins for
    /// MAPI32.DLL and ClrLib. One class, so that the tests, which share MAPI_OUTBOX and the log,
    /// run one at a time.
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// File in the temp folder that the plug-in's logger is expected to append to.
        /// </summary>
        private static readonly string s_log = Path.Combine(Path.GetTempPath(), "valdarix.log");

        [Fact]
        public void SendMailDirect_SendsAtOnceWithTheExistingAttachmentOnly()
        {
            string outbox = NewOutbox();
            string attachment = Path.GetTempFileName();
            using (var plugin = new MailPlugin())
            {
                plugin.SendMailDirect("ann@example.com", "Report", "See attached.", new List<string> { attachment, attachment + ".missing" });
            }
            // Only the temp file that exists is expected as an attachment; the same path with
            // .missing appended must be dropped.
            Assert.Equal(string.Format("To: ann@example.com\nSubject: Report\nAttachment: {0}\nDialog: no\n\nSee attached.\n", attachment),
                Assert.Single(Mails(outbox)));
        }

        [Fact]
        public void SendMailPopup_AsksForTheComposeWindow()
        {
            string outbox = NewOutbox();
            using (var plugin = new MailPlugin())
            {
                // A null attachment list is passed and must be accepted.
                plugin.SendMailPopup("ann@example.com", "Hello", "Body", null);
            }
            Assert.Equal("To: ann@example.com\nSubject: Hello\nDialog: yes\n\nBody\n", Assert.Single(Mails(outbox)));
        }

        [Fact]
        public void OneHandler_HandsOnCcAndBcc_AndStartsEachMailEmpty()
        {
            string attachment = Path.GetTempFileName();
            var handler = new MailHandler();
            string first = NewOutbox();
            handler.SendMail(new MailObject("ann@example.com", "One", "First", attachment) { CCEmailAddress = "cc@example.com", BCCEmailAddress = "bcc@example.com" });
            string second = NewOutbox();
            // The second mail must carry none of the first mail's Cc, Bcc or attachment, and the
            // invalid Cc is expected to be left out.
            handler.SendMail(new MailObject("bob@example.com", "Two", "Second", new List<string>()) { CCEmailAddress = "not an address" });

            Assert.Equal(string.Format("To: ann@example.com\nCc: cc@example.com\nBcc: bcc@example.com\nSubject: One\nAttachment: {0}\nDialog: no\n\nFirst\n", attachment),
                Assert.Single(Mails(first)));
            Assert.Equal("To: bob@example.com\nSubject: Two\nDialog: no\n\nSecond\n", Assert.Single(Mails(second)));
        }

        [Fact]
        public void NoValidAddress_PopupGoesOutEmpty_DirectShowsTheMailClientsError()
        {
            // Length before the test, so that earlier lines in the shared log are not matched.
            long logStart = File.Exists(s_log) ? new FileInfo(s_log).Length : 0;
            var shown = new List<string>();
            // The error box is modal and blocks SendMail, but it still pumps messages, so this
            // Windows Forms timer fires meanwhile, records the caption and text of each open form
            // and closes it so that SendMail can return.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The box text is read from the private field msgbox_text through reflection.
                    shown.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            var handler = new MailHandler(null);

            string outbox = NewOutbox();
            handler.SendMailViaPopup(new MailObject("", "Draft", "Body", new List<string>()));
            // An empty address still sends in popup mode, with no To line and no box shown.
            Assert.Equal("Subject: Draft\nDialog: yes\n\nBody\n", Assert.Single(Mails(outbox)));
            Assert.Empty(shown);

            outbox = NewOutbox();
            handler.SendMail(new MailObject("no-at-sign", "Bad", "Body", new List<string>()));
            timer.Stop();
            // In direct mode a mail with no valid address is not written; MAPISendMail returns 25,
            // which GetError turns into The recipients are invalid.
            Assert.Empty(Mails(outbox));
            Assert.Equal(new[] { "Sending mail failed: Mail protocol returned this error: The recipients are invalid." }, shown);
            Assert.Contains("Email was not sent, return value: 25.", ReadLogFrom(logStart));
        }

        [Fact]
        public void MailPlugin_LogsStartOnCreation_AndStopOnceOnDispose()
        {
            long logStart = File.Exists(s_log) ? new FileInfo(s_log).Length : 0;
            var plugin = new MailPlugin();
            Assert.Contains("Starting Mail module", ReadLogFrom(logStart));
            plugin.Dispose();
            // The second Dispose must not log again.
            plugin.Dispose();
            Assert.Single(ReadLogFrom(logStart).Split('\n'), line => line.Contains("Stopping Mail module"));
        }

        [Fact]
        public void GetError_NamesAnUnknownCode()
        {
            // GetError needs no logger, so null is enough; 7 is a gap in the table and 99 lies
            // past its end.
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
            // Set per test, so each mail lands in its own empty folder.
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
            return outbox;
        }

        private static string[] Mails(string outbox)
        {
            return Directory.GetFiles(outbox).Select(File.ReadAllText).ToArray();
        }

        private static string ReadLogFrom(long offset)
        {
            using (var reader = new StreamReader(s_log))
            {
                // Reads from the recorded length to the end, which holds only the lines written
                // since then.
                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }
    }
}
