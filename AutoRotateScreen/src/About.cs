/*
 * Builds the About dialog in code, with no designer. A label filling the window shows the title,
 * looked up for the current UI culture, with the product version on a second line. The dialog has
 * a fixed size, is centered on screen and closes through an OK button docked at the bottom.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace AutoRotateScreen
{
    /// <summary>
    /// The About dialog: the program's title and version, and an OK button.
    /// </summary>
    class About : Form
    {
        public About()
        {
            Label text = new Label();
            text.Dock = DockStyle.Fill;
            text.TextAlign = ContentAlignment.MiddleCenter;
            text.Text = Localization.AutoRotateScreen.ResourceManager.GetString("AutoRotateScreenTitle", CultureInfo.CurrentUICulture)
                + "\nVersion " + Application.ProductVersion;

            Button ok = new Button();
            ok.Dock = DockStyle.Bottom;
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;

            Controls.Add(text);
            Controls.Add(ok);
            // Enter presses OK, and because the button's DialogResult is set, pressing it ends a
            // modal ShowDialog with OK.
            AcceptButton = ok;
            ClientSize = new Size(260, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "About";
        }
    }
}
