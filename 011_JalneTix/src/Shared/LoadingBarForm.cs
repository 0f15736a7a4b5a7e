using System.Windows.Forms;

namespace JalneTix.Shared
{
    /// <summary>
    /// A small window with a running bar, shown while furniture families load.
    /// </summary>
    public class LoadingBarForm : Form
    {
        public LoadingBarForm()
        {
            Text = "TorbeFen: loading families";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 40);
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill });
        }
    }
}
