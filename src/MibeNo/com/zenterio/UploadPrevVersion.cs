using System.Windows.Forms;
using com.zenterio;

namespace MibeNo.com.zenterio
{
    /// <summary>
    /// Asked when an export did not finish: Yes starts a new export, No resumes the unfinished one
    /// </summary>
    public class UploadPrevVersion : Form
    {
        public UploadPrevVersion()
        {
            Text = "Unfinished export";
            var panel = this.addVerticalPanel(8, 8);
            panel.addLabel("The last export did not finish. Start a new export?\nChoose No to resume the unfinished one.");
            var buttons = panel.addHorizontalPanel(4, 4, false);
            buttons.addButton("Yes", b => DialogResult = DialogResult.Yes);
            buttons.addButton("No", b => DialogResult = DialogResult.No);
            this.fitToContent();
        }
    }
}
