/*
 * Opens a shared log in the temp folder and wraps MailHandler, offering popup and direct send
 * calls that take a separate address, subject, body and file list. Each call keeps only the files
 * that exist on disk, builds a MailObject and hands it to the handler with the matching mode.
 * Start and stop markers are written to the log on construction and on the first dispose.
 */
using Mail.Handler;
using ClrLib.Logging.Impl;
using ClrLib.Logging.Intf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Mail
{
    public class MailPlugin : IDisposable
    {
        #region privat fields
        private readonly IMailHandler mailHandler;
        private readonly LoggerInterface m_logger;
        private bool m_IAmDisposed;
        #endregion
        public MailPlugin()
        {
            m_IAmDisposed = false;
            m_logger = new FileLogger(
                Path.Combine(Path.GetTempPath(),
                         "valdarix.log"), 2147483);
            m_logger.Info(
 "-------------Starting Mail module-----------------");
            // The handler gets this logger, so its entries share the module's log file.
            mailHandler = new MailHandler(m_logger);
        }

        ~MailPlugin()
        {
            Dispose(false);
        }

        public void SendMailPopup(string address, string subject, string body, IList<string> files)
        {
            // A null file list becomes empty; missing files are removed here and again by the
            // handler.
            TryToSendMail(new MailObject(address, subject, body, files == null ? new List<string>() : files.Where(f => File.Exists(f)).ToList()), false);
        }

        public void SendMailDirect(string address, string subject, string body, IList<string> files)
        {
            TryToSendMail(new MailObject(address, subject, body, files == null ? new List<string>() : files.Where(f => File.Exists(f)).ToList()), true);
        }

        private void TryToSendMail(MailObject mailObject, bool sendImmediately)
        {
            // Logged at info level on every call, unlike the handler's debug-only address entry.
            m_logger.Info(string.Format("Send mail to {0}{1}.", mailObject.EmailAddress, sendImmediately ? " immediately" : ""));
            try
            {
                if (sendImmediately)
                {
                    mailHandler.SendMail(mailObject);
                }
                else
                {
                    mailHandler.SendMailViaPopup(mailObject);
                }
            }
            catch (Exception ex)
            {
                // Catches anything the handler lets through; the failure is logged but not shown
                // or rethrown.
                m_logger.Error(string.Format("ERROR: {0}", ex));
            }

        }

        #region IDisposable Members
        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
       }

        /// <summary>
        /// Private implementation of Dispose pattern. 
        /// Will be called when Dispose is called or by the finalizer
        /// </summary>
        /// <param name="callerIsDispose">Will be true when called from Dispose, and false when called
        /// from the finalizer</param>
        private void Dispose(bool callerIsDispose)
        {
            if (m_IAmDisposed)
            {
                return;
            }
            else
            {
                // The stop marker is written once, by whichever of Dispose or the finalizer runs
                // first.
                m_logger.Info(
                "-------------Stopping Mail module-----------------");
                m_IAmDisposed = true;
            }
        }
        #endregion
    }
}
