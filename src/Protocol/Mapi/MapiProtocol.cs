/*
 * Sends one mail through Simple MAPI: the Add methods queue recipient and attachment descriptors,
 * and SendMailDirect or SendMailPopup copies the queues into unmanaged arrays inside a MapiMessage
 * and calls MAPISendMail. A finally block frees the arrays and clears both queues, so every send
 * starts empty whatever its outcome. Callers get the raw MAPI return code, which GetError turns
 * into text.
 */
using ClrLib.Logging.Intf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Mail.Protocol.Mapi
{
    /// <summary>
    /// Simple MAPI through the mail client's MAPI32.DLL. Recipients and attachments are collected,
    /// handed to MAPISendMail in one MapiMessage and cleared after each send, so that one instance
    /// can serve many mails.
    /// </summary>
    public class MapiProtocol : IMailProtocol
    {
        #region MAPI constants
        /// <summary>
        /// Lets the mail client show a logon prompt when needed; both send modes pass it, since no
        /// session handle is given.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x1;
        /// <summary>
        /// Asks the client to open its compose window for the user to edit and send; popup mode
        /// combines it with MAPI_LOGON_UI, giving 0x9.
        /// </summary>
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_TO = 1;
        private const int MAPI_CC = 2;
        private const int MAPI_BCC = 3;

        /// <summary>
        /// Text for each Simple MAPI return code, indexed by the code; 7 is not a MAPI code.
        /// </summary>
        private static readonly string[] s_errors =
        {
            "Success", "The user canceled", "General failure", "Logging on to the mail client failed",
            "The disk is full", "Not enough memory", "Access denied", null, "Too many sessions are open",
            "Too many attachments", "Too many recipients", "An attachment was not found",
            "An attachment could not be opened", "An attachment could not be written",
            "A recipient is unknown", "A recipient type is wrong", "There are no messages",
            "The message is invalid", "The text is too large", "The session is invalid",
            "The message type is not supported", "A recipient is ambiguous", "The message is in use",
            "The network failed", "The edit fields are invalid", "The recipients are invalid",
            "The mail client does not support this"
        };
        #endregion

        #region privat fields
        private readonly LoggerInterface m_logger;
        /// <summary>
        /// Entries stay queued until the next SendMail, which empties both lists.
        /// </summary>
        private readonly List<MapiRecipDesc> m_recipients = new List<MapiRecipDesc>();
        private readonly List<MapiFileDesc> m_attachments = new List<MapiFileDesc>();
        #endregion

        public MapiProtocol(LoggerInterface logger)
        {
            m_logger = logger;
        }

        public void AddAttachment(string fileName)
        {
            // nPosition -1 tells MAPI not to place the attachment at a position in the body text;
            // the shown name is the path's last part, so C:\tmp\a.txt appears as a.txt.
            m_attachments.Add(new MapiFileDesc { nPosition = -1, lpszPathName = fileName, lpszFileName = Path.GetFileName(fileName) });
        }

        public bool AddRecipientTo(string email)
        {
            return AddRecipient(email, MAPI_TO);
        }

        public bool AddRecipientBCC(string email)
        {
            return AddRecipient(email, MAPI_BCC);
        }

        public bool AddRecipientCC(string email)
        {
            return AddRecipient(email, MAPI_CC);
        }

        public string GetError(int returnCode)
        {
            // Code 7 has a null slot and codes outside 0..26 have none, so both fall through to
            // the generic text; for example, 99 gives Unknown MAPI error code 99.
            if (returnCode >= 0 && returnCode < s_errors.Length && s_errors[returnCode] != null)
            {
                return s_errors[returnCode];
            }
            return string.Format("Unknown MAPI error code {0}", returnCode);
        }

        public int SendMailDirect(string strSubject, string strBody)
        {
            return SendMail(strSubject, strBody, MAPI_LOGON_UI);
        }

        public int SendMailPopup(string strSubject, string strBody)
        {
            return SendMail(strSubject, strBody, MAPI_LOGON_UI | MAPI_DIALOG);
        }

        private bool AddRecipient(string email, int recipClass)
        {
            // The address is not checked here and the call always returns true; the SMTP: prefix
            // gives the mail client the address type.
            m_recipients.Add(new MapiRecipDesc { ulRecipClass = recipClass, lpszName = email, lpszAddress = "SMTP:" + email });
            return true;
        }

        /// <summary>
        /// Marshals the collected recipients and attachments, calls MAPISendMail and returns its code.
        /// </summary>
        private int SendMail(string subject, string body, int flags)
        {
            // An empty list yields IntPtr.Zero with a count of 0, which MAPI reads as no
            // recipients or no attachments.
            var message = new MapiMessage
            {
                lpszSubject = subject,
                lpszNoteText = body,
                nRecipCount = m_recipients.Count,
                lpRecips = ToUnmanaged(m_recipients),
                nFileCount = m_attachments.Count,
                lpFiles = ToUnmanaged(m_attachments)
            };
            try
            {
                // No session and no parent window are passed; the last argument is reserved and
                // must be 0.
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, ref message, flags, 0);
                if (m_logger.IsDebugEnabled())
                {
                    m_logger.Debug(string.Format("MAPISendMail with {0} recipients and {1} files returned {2}.",
                        message.nRecipCount, message.nFileCount, result));
                }
                return result;
            }
            finally
            {
                // Runs even when MAPISendMail throws, so the marshaled strings and blocks are
                // freed and the queued entries do not carry over into the next mail.
                FreeUnmanaged<MapiRecipDesc>(message.lpRecips, message.nRecipCount);
                FreeUnmanaged<MapiFileDesc>(message.lpFiles, message.nFileCount);
                m_recipients.Clear();
                m_attachments.Clear();
            }
        }

        private static IntPtr ToUnmanaged<T>(List<T> items)
        {
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }
            // Items are laid out back to back: with 3 items, item i starts at block + i * size,
            // and the block holds 3 * size bytes.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr block = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                // false because the new block holds no earlier structure whose strings would need
                // freeing first.
                Marshal.StructureToPtr(items[i], block + i * size, false);
            }
            return block;
        }

        private static void FreeUnmanaged<T>(IntPtr block, int count)
        {
            // DestroyStructure frees the ANSI strings that StructureToPtr allocated for each item;
            // with a count of 0 and a zero pointer nothing is destroyed, and FreeHGlobal does
            // nothing.
            for (int i = 0; i < count; i++)
            {
                Marshal.DestroyStructure(block + i * Marshal.SizeOf(typeof(T)), typeof(T));
            }
            Marshal.FreeHGlobal(block);
        }

        #region Simple MAPI interop
        /// <summary>
        /// The ANSI entry point of Simple MAPI; strings in the structures below are marshaled as
        /// ANSI too.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, ref MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Field order and types must match the native MapiMessage layout, because the struct is
        /// passed by reference to MAPISendMail.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiMessage
        {
            public int ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            public int flFlags;
            public IntPtr lpOriginator;
            public int nRecipCount;
            public IntPtr lpRecips;
            public int nFileCount;
            public IntPtr lpFiles;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int ulReserved;
            public int ulRecipClass;
            public string lpszName;
            public string lpszAddress;
            public int ulEIDSize;
            public IntPtr lpEntryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int ulReserved;
            public int flFlags;
            public int nPosition;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }
        #endregion
    }
}
