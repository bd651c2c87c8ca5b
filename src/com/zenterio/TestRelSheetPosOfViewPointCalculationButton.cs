/*
 * A test command that lets the user choose 360 viewpoints from all saved viewpoints under the root
 * folder. It then computes each chosen viewpoint's relative 2D position against the active view.
 * An exception is logged with its stack trace, and the command returns 0 either way.
 */
using System;
using Autodesk.Navisworks.Api.Plugins;
using Autodesk.Navisworks.Api;

namespace com.zenterio
{
    [Plugin("TestRelSheetPosOfViewPointCalculationButton", "OBDEMEX", DisplayName = "Relative sheet positions")]
    [AddInPlugin(AddInLocation.AddIn)]
    public class TestRelSheetPosOfViewPointCalculationButton : AddInPlugin
    {
        public override int Execute(params string[] parameters)
        {
            try
            {
                var viewPoints = DataModelHelper.letUserSelect360Views(SavedItemHelper.getAllViewPoints(SavedItemHelper.getRootFolder()));

                foreach (var viewPoint in viewPoints)
                {
                    // The position is worked out against the view that is active when the command
                    // runs.
                    var rel2dPos = SavedItemHelper.getRelative2dPosOf(Application.ActiveDocument.ActiveView, viewPoint);
                }
            }
            catch (Exception e)
            {
                Log.printStacktrace(e);
            }

            return 0;
        }
    }
}
