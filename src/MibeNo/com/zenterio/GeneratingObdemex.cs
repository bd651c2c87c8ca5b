/*
 * A window that shows an export's progress with a bar and a status line. The caller sets the bar's
 * maximum, then pushes values and text as work advances. When the user closes the window,
 * isFormClosed becomes true, and the export loop can poll it to stop.
 */
using System.Windows.Forms;
using com.zenterio;

namespace MibeNo.com.zenterio
{
    /// <summary>
    /// Shows the export's progress; closing it stops the export
    /// </summary>
    public class GeneratingObdemex : Form
    {
        /// <summary>
        /// The bar keeps WinForms' default Minimum of 0, so values run from 0 up to whatever
        /// SetMaxProgressBarValue sets.
        /// </summary>
        private readonly ProgressBar progressBar = new ProgressBar { Width = 400 };
        private readonly Label renderProgressLabel;

        /// <summary>
        /// Set only by the FormClosed handler and never reset, so once the window is closed it
        /// stays true for the life of this object.
        /// </summary>
        public bool isFormClosed { get; private set; }

        public GeneratingObdemex()
        {
            Text = "Generating ZenteRio export";
            var panel = this.addVerticalPanel(8, 8);
            panel.Controls.Add(progressBar);
            renderProgressLabel = panel.addLabel("Starting");
            FormClosed += (sender, args) => isFormClosed = true;
            this.fitToContent();
        }

        public void SetMaxProgressBarValue(int value)
        {
            progressBar.Maximum = value;
        }

        /// <summary>
        /// ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum..Maximum, so
        /// the maximum must be set before the first value that exceeds 100.
        /// </summary>
        public void SetProgressBarValue(int value)
        {
            progressBar.Value = value;
        }

        public void SetRenderProgressLabelText(string text)
        {
            renderProgressLabel.Text = text;
        }
    }
}
