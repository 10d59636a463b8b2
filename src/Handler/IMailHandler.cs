/*
 * Sends a MailObject either directly or through a popup for review.
 */
namespace Mail.Handler
{
    public interface IMailHandler
    {
        void SendMail(MailObject mailObject);
        void SendMailViaPopup(MailObject mailObject);
    }
}
