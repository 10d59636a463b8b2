/*
 * Takes a mode, an address, a subject and a body from the command line and sends one mail through
 * MailPlugin, either directly or in the mail client's compose window. Any further arguments are
 * passed on as attachment paths.
 */
using Mail;
using System;
using System.Linq;

namespace SendMail
{
    /// <summary>
    /// The host application's part: creates MailPlugin, sends one mail and disposes the plug-in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than four arguments or an unknown mode prints usage and exits with 1.
            if (args.Length < 4 || (args[0] != "direct" && args[0] != "popup"))
            {
                Console.Error.WriteLine("Usage: SendMail direct|popup <address> <subject> <body> [file...]");
                return 1;
            }
            // The using block disposes the plug-in even if sending throws.
            using (var plugin = new MailPlugin())
            {
                if (args[0] == "direct")
                {
                    plugin.SendMailDirect(args[1], args[2], args[3], args.Skip(4).ToList());
                }
                else
                {
                    plugin.SendMailPopup(args[1], args[2], args[3], args.Skip(4).ToList());
                }
            }
            return 0;
        }
    }
}
