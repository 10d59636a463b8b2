/*
 * Mail transport filled by attachment and recipient calls, then sent; each send returns an integer
 * code that GetError turns into text.
 */
namespace Mail.Protocol
{
    public interface IMailProtocol
    {
        void AddAttachment(string fileName);
        bool AddRecipientTo(string email);
        bool AddRecipientBCC(string email);
        bool AddRecipientCC(string email);
        string GetError(int returnCode);

        int SendMailDirect(string strSubject, string strBody);

        int SendMailPopup(string strSubject, string strBody);
    }
}
