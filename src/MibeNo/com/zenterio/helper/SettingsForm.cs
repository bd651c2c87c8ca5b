/*
 * A settings window whose inputs report each change right away through callbacks. Save only calls
 * onSave and then closes the window, so changes already passed to the callbacks stay applied even
 * if the window is closed without saving.
 */
using System;
using System.Windows.Forms;
using com.zenterio;

namespace MibeNo.com.zenterio.helper
{
    public class SettingsForm : Form
    {
        public SettingsForm(double cameraHeight, bool alwaysFullLights, Action<bool> onSceneLightChanged,
            Action<double> onSlicedLevelChanged, Action onSave)
        {
            Text = "Settings";
            var panel = this.addVerticalPanel(8, 8);
            panel.addLabel("Camera height above the bounding box bottom (m)");
            // addNumberInput calls this on every edit that parses, so typing "1.25" reports 1,
            // then 1.2, then 1.25. The returned true is not used by addNumberInput.
            panel.addNumberInput(cameraHeight, height =>
            {
                onSlicedLevelChanged(height);
                return true;
            });
            var fullLights = new CheckBox { Text = "Always use full lights", Checked = alwaysFullLights, AutoSize = true };
            // Reads the box's own Checked state inside the handler, so each toggle passes on the
            // new value.
            fullLights.CheckedChanged += (sender, args) => onSceneLightChanged(fullLights.Checked);
            panel.Controls.Add(fullLights);
            // onSave runs before Close, so the form and its controls still exist while the values
            // are saved.
            panel.addButton("Save", b =>
            {
                onSave();
                Close();
            });
            this.fitToContent();
        }
    }
}
