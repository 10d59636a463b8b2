// Stand-in for the maker's ClrLib library (not served anywhere): only what the Mail plug-in calls.
using System.Windows.Forms;

namespace ClrLib.System_wrappers
{
    /// <summary>
    /// The message box behind an interface.
    /// </summary>
    public interface IWeldavikMessageBox
    {
        DialogResult Show(string text);
        DialogResult Show(string text, string caption, MessageBoxButtons buttons);
    }

    /// <summary>
    /// Hands on to the real Windows Forms MessageBox.
    /// </summary>
    public class WeldavikMessageBox : IWeldavikMessageBox
    {
        public DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(text, caption, buttons);
        }
    }
}
