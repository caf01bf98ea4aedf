using System.Windows.Forms;

namespace Draderel.Installer
{
    /// <summary>
    /// Message box with the product's caption.
    /// </summary>
    public static class MessageBoxUnicorn
    {
        public static DialogResult Show(string text)
        {
            return Show(false, text);
        }

        /// <summary>
        /// error shows the error icon instead of the information icon.
        /// </summary>
        public static DialogResult Show(bool error, string text)
        {
            return MessageBox.Show(text, "unicorn 2", MessageBoxButtons.OK, error ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }
}
