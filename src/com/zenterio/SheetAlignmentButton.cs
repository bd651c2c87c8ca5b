/*
 * Add-in command, bound to Alt+Shift+A, that links the model with a sheet to import waypoints. It
 * creates an ObdemexImporter and starts its alignment; any exception is reported to Rollbar.
 */
using System;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;

namespace com.zenterio
{
    [Plugin("SheetAlignmentButton", "OBDEMEX",
        DisplayName = "Link to \nZenterio sheet",
        ToolTip = "Link with a ZenteRio Sheet to import waypoints")]
    [AddInPlugin(AddInLocation.AddIn, Icon="ObdemexUploader/nw_icon_link_small.png", LargeIcon="ObdemexUploader/nw_icon_link.png",
        Shortcut = "Alt+Shift+A", ShortcutWindowTypes = "")]
    public class SheetAlignmentButton : AddInPlugin
    {
        public override int Execute(params string[] parameters)
        {
            try
            {
                ObdemexImporter importer = new ObdemexImporter();
                importer.startAlignment();
            }
            catch (Exception ex)
            {
                ex.printStacktraceToRollbar();
            }
            // Returns 0 whether alignment started or threw.
            return 0;
        }
    }
}
