/*
 * Turns a MailObject into calls on the MapiProtocol instance built in the constructor. Attachments
 * that exist on disk and valid, non-blank recipients are added first, then the mail is sent either
 * directly or through a popup. Both public send methods lead into one private routine that differs
 * only by the send-direct flag. The protocol's integer result is then reported as a debug entry, a
 * warning, or an error plus a message box. Exceptions raised while building or sending are logged
 * and shown to the user, not passed on; disposing only marks the instance as disposed.
 */
using ClrLib;
using ClrLib.Logging.Impl;
using ClrLib.Logging.Intf;
using ClrLib.System_wrappers;
using Mail.Protocol.Mapi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Mail.Handler
{
    public class MailHandler : IMailHandler, IDisposable
    {
        #region connect dispose
        /// <summary>
        /// Set by the first Dispose call so that later calls and the finalizer return early.
        /// </summary>
        private bool m_IAmDisposed;
        #endregion
        private readonly LoggerInterface m_logger;
        private readonly IWeldavikMessageBox m_MessageBox;

        #region protocol 
        /// <summary>
        /// Created once per handler; attachments and recipients are added to it before each send
        /// call.
        /// </summary>
        private readonly Protocol.IMailProtocol mailProtocol;
        #endregion

        public MailHandler() : this(new FileLogger(Path.Combine(Path.GetTempPath(), "valdarix.log"), 2147483))
        {
        }

        public MailHandler(LoggerInterface log)
        {
            // A null logger is replaced by a file logger in the temp folder, the same one the
            // parameterless constructor builds.
            m_logger = log ?? new FileLogger(
 Path.Combine(Path.GetTempPath(),
         "valdarix.log"), 2147483);
            m_MessageBox = new WeldavikMessageBox();
            // The protocol receives the same logger, so protocol and handler entries end up in one
            // log.
            mailProtocol = new MapiProtocol(m_logger);
        }

        #region connect dispose
        ~MailHandler()
        {
            Dispose(false);
        }
        #endregion

        public void SendMail(MailObject mailObject)
        {
            // Passing true selects SendMailDirect on the protocol.
            sendMailParametersNotNull(mailObject.EmailAddress, mailObject.CCEmailAddress, mailObject.BCCEmailAddress, mailObject.Subject, mailObject.Body, mailObject.Attachements, true);
        }

        public void SendMailViaPopup(MailObject mailObject)
        {
            // Passing false selects SendMailPopup on the protocol.
            sendMailParametersNotNull(mailObject.EmailAddress, mailObject.CCEmailAddress, mailObject.BCCEmailAddress, mailObject.Subject, mailObject.Body, mailObject.Attachements, false);
        }

        private void sendMailParametersNotNull(
                    string address,
                    string ccAddress,
                    string bccAddress,
                    string subject,
                    string sBody,
                    IList<string> attachements, 
                    bool sendDirect)
        {
            // Only the address and subject are logged, and only at debug level; body, CC and BCC
            // are not written.
            if (m_logger.IsDebugEnabled())
            {
                m_logger.Debug(string.Format("Address: {0}", address));
                m_logger.Debug(string.Format("Subject: {0}", subject));
            }
            try
            {
                // Paths that do not exist when this runs are skipped with no log entry or error.
                foreach (var file in attachements.Where(f => File.Exists(f)))
                {
                    if (m_logger.IsDebugEnabled())
                    {
                        m_logger.Debug(string.Format("Attached file: {0}", file));
                    }
                    mailProtocol.AddAttachment(file);
                }

                // Blank addresses and those that Web.IsEmailAddressValid rejects are dropped
                // without notice; the send below still runs with whatever recipients remain.
                if (!string.IsNullOrWhiteSpace(address) && Web.IsEmailAddressValid(address))
                {
                    mailProtocol.AddRecipientTo(address);
                }
                if (!string.IsNullOrWhiteSpace(ccAddress) && Web.IsEmailAddressValid(ccAddress))
                {
                    mailProtocol.AddRecipientCC(ccAddress);
                }
                if (!string.IsNullOrWhiteSpace(bccAddress) && Web.IsEmailAddressValid(bccAddress))
                {
                    mailProtocol.AddRecipientBCC(bccAddress);
                }

                int sendMailResult;
                if (sendDirect)
                {
                    sendMailResult = mailProtocol.SendMailDirect(
                        subject,
                        sBody);
                }
                else
                {
                    sendMailResult = mailProtocol.SendMailPopup(
                        subject,
                        sBody);
                }

                // Non-zero results are reported here instead of thrown, so the caller gets no
                // return value or exception for a failed send.
                handleProtocolReturnValue(sendMailResult);
            }
            catch (Exception exc)
            {
                // Any exception, including one from an attachment or recipient call, ends the
                // attempt; it is logged in full and its text is shown in a message box instead of
                // being rethrown.
                m_logger.Error(string.Format("ERROR: {0}", exc));
                m_MessageBox.Show(exc.ToString());
            }

        }

        private void handleProtocolReturnValue(int sendMailResult)
        {
            // Result codes: 0 means sent, 1 means the user cancelled, and any other value is
            // treated as a protocol error whose text comes from GetError.
            if (sendMailResult == 0)
            {
                //success
                if (m_logger.IsDebugEnabled())
                {
                    m_logger.Debug("Email was sent.");
                }
            }
            else if (sendMailResult == 1)
            {
                //user cancels
                m_logger.Warn("Email was not sent, user canceled.");
            }
            else
            {
                m_logger.Error(string.Format("Email was not sent, return value: {0}.", sendMailResult));
                m_logger.Error(string.Format("Protocol error: {0}.", mailProtocol.GetError(sendMailResult)));
                m_MessageBox.Show(string.Format("Mail protocol returned this error: {0}.",
                        mailProtocol.GetError(sendMailResult)),
                        "Sending mail failed",
                        MessageBoxButtons.OK);
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Private implementation of Dispose pattern. 
        /// Will be called when Dispose is called or by the finalizer
        /// </summary>
        /// <param name="callerIsDispose">Will be true when called from Dispose, and false when called
        /// from the finalizer</param>
        private void Dispose(bool callerIsDispose)
        {
            // Only the flag changes; nothing else is released here, whatever the value of
            // callerIsDispose.
            if (m_IAmDisposed)
            {
                return;
            }
            else
            {
                m_IAmDisposed = true;
            }
        }
    }
}
