/*
 * Adds a Navisworks add-in command, with an Alt+Shift+Z shortcut, that opens a settings form for
 * the camera height above the bounding box bottom and the always-use-full-lights flag. The form
 * gets the current values plus three callbacks: two write edits straight into the shared user
 * settings object and one saves that object to file. Any exception while building or showing the
 * form is logged as its message, and the command returns 0 either way.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using MibeNo;
using System;
using System.Drawing;

namespace com.zenterio
{
    [Plugin("SettingsPlugin", "OBDEMEX",
    DisplayName = "Settings",
    ToolTip = "More information on Zenterio's Navisworks Plugin")]

    [AddInPlugin(AddInLocation.AddIn,
        Icon = "ObdemexUploader/small_settings_icon.png",
        LargeIcon = "ObdemexUploader/settings_icon.png",
        Shortcut = "Alt+Shift+Z",
        ShortcutWindowTypes = "")]
    public class SettingsButton : AddInPlugin
    {
        public override int Execute(params string[] parameters)
        {
            try
            {
                // Each callback fetches the settings object again from the app manager when it
                // runs, so edits land in whatever settings object that returns at that time.
                var settingsForm = new MibeNo.com.zenterio.helper.SettingsForm(
                HbNavisworksAppManager.instance().GetUserSettings().cameraHeightFromBoundingBoxBottom,
                HbNavisworksAppManager.instance().GetUserSettings().alwaysUseFullLights,
                (alwaysUseFullLights) =>
                {
                    HbNavisworksAppManager.instance().GetUserSettings().alwaysUseFullLights = alwaysUseFullLights;
                },
                (cameraHeight) =>
                {
                    HbNavisworksAppManager.instance().GetUserSettings().cameraHeightFromBoundingBoxBottom = cameraHeight;
                },
                () => { HbNavisworksAppManager.instance().GetUserSettings().saveToFile(); });
                settingsForm.Show();
            }
            catch (Exception e)
            {
                Log.e(e.Message);
            }

            return 0;
        }
    }
}
