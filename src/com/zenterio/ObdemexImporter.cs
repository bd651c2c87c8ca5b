/*
 * Runs the sheet alignment round trip with the uploader app. The user's chosen sheet is rendered
 * to an image, and import is registered for the answer. The uploader is started if needed, and an
 * align command pointing at the image is queued. When the alignment message comes back, import
 * maps each waypoint through the two inverted transforms and the sheet's camera into model
 * coordinates. It then saves a perspective viewpoint there in a shared folder.
 */
using System;
using System.Linq;
using Autodesk.Navisworks.Api;
using com.zenterio.datamodel;
using MibeNo.com.zenterio.helper;

namespace com.zenterio
{
    /// <summary>
    /// Links a sheet with a ZenteRio sheet and imports its waypoints as saved 360 viewpoints
    /// </summary>
    public class ObdemexImporter
    {
        private const string FOLDER_360_VIEWS = "HB 360 Views";

        internal void startAlignment()
        {
            // The picker is modeless: Show returns at once, and everything below runs later when
            // OK is pressed.
            new TreeFormCheckBox("Sheet Selection", "Select the sheet to link with a ZenteRio sheet:", sheets =>
            {
                if (sheets.isNullOrEmpty())
                {
                    Log.e("Please select a sheet to link.", "No sheet selected");
                    return;
                }

                var manager = HbNavisworksAppManager.instance();
                int width, height;
                // Only the first checked viewpoint is used. The image's longer side is 4096
                // pixels, and the returned string is sent to the uploader as pluginJsonPath.
                var sheetImage = DataModelHelper.saveSheetToFile(sheets[0], manager.getObdemexFolder().getChild("alignment-sheet.png"), out width, out height, 4096);
                manager.setSheetAligned(sheets[0]);
                var webServer = manager.getPluginWebserver();
                // import is registered before the uploader is started and the command is queued.
                manager.setOnAlignmentResponse(import);
                HbExtensions.startUploaderAppIfNeeded(manager.getObdemexFolder(), () =>
                {
                    var toSend = new PluginServerResponse
                    {
                        mode = 1,
                        labelOrLocationCommand = PluginCommand.COMMAND_ALIGN_SHEET,
                        pluginJsonPath = sheetImage
                    };
                    // The send is not awaited, so the callback returns at once. A fault in the
                    // task is only logged.
                    HbExtensions.handlePluginServerResponseAsync(webServer, toSend).LogTaskErrors();
                }, "ObdemexUploader.exe", "-minimize");
            }).Show();
        }

        /// <summary>
        /// Saves a viewpoint for each waypoint of the linked sheet whose 360 view is not saved yet
        /// </summary>
        private void import()
        {
            try
            {
                var manager = HbNavisworksAppManager.instance();
                var message = manager.getPluginWebserver().alignmentMessage;
                var sheet = message.slideContainer.slides[0];
                // Waypoints arrive in ZenteRio local coordinates. Inverting world→local gives
                // local→world.
                var toWorld = message.zenterioWorldToLocal.inverse();
                // Inverting the Autodesk local→world matrix takes the world point onto the plugin
                // sheet image in pixels.
                var toPluginSheetPixel = message.autodeskLocalToWorld.inverse();
                var sheetView = manager.getSheetAligned().Viewpoint;
                // Every imported viewpoint gets the same height: the model's bounding-box bottom
                // plus the sliced level from the settings.
                var z = Application.ActiveDocument.GetBoundingBox(false).Min.Z + manager.getSlicedLevelInModelUnit();
                foreach (var waypoint in sheet.waypoints)
                {
                    var target = sheet.slideNodes.FirstOrDefault(s => s.sId == waypoint.targetSId);
                    // Waypoints whose target slide is missing, or whose viewpoint already exists
                    // under its guid string, are skipped. This lets a second import add only the
                    // new ones.
                    if (target == null || SavedItemHelper.isSavedViewItemExists(target.metadata.navisworksGuid.ToString()))
                        continue;

                    // Composition: sheet local → world → plugin sheet pixel. Dividing by the
                    // sheet's pixel size below turns the pixel into the relative 0..1 position
                    // that toModel expects.
                    var pixel = toPluginSheetPixel.transformPoint(toWorld.transformPoint(new Vector2d(waypoint.x, waypoint.y)));
                    var viewpoint = new Viewpoint
                    {
                        Position = toModel(sheetView, pixel.x / message.pluginSheetWidthInPixel,
                            pixel.y / message.pluginSheetHeightInPixel, z),
                        Projection = ViewpointProjection.Perspective
                    };
                    // The target's navisworksGuid string is the key that the existence check above
                    // looks for.
                    var saved = viewpoint.saveToViewPoints(target.name, target.metadata.navisworksGuid.ToString(), rotatedToTheRight: true);
                    SavedItemHelper.getOrAddRootFolder(FOLDER_360_VIEWS).addChild(saved);
                    manager.addOrReplaceSavedViewpointToDict(saved, target.sId);
                }
            }
            catch (Exception e)
            {
                // Any failure stops the loop, so viewpoints saved before it are kept.
                e.printStacktraceToRollbar();
            }
        }

        /// <summary>
        /// Model position of a point given relative (0..1, y down) on the image of an orthographic sheet
        /// </summary>
        private static Point3D toModel(Viewpoint sheet, double relativeX, double relativeY, double z)
        {
            // HeightField is the sheet's full height in model units, and the width comes from the
            // active view's aspect. For example, relative (0.5, 0.5) gives x = y = 0, which is the
            // sheet camera's position. Relative (0.5, 0) gives y = HeightField/2, which is the top
            // edge.
            var view = Application.ActiveDocument.ActiveView;
            var y = (1 - 2 * relativeY) * sheet.HeightField / 2;
            var x = (2 * relativeX - 1) * sheet.HeightField / 2 * view.Width / view.Height;
            var right = rotate(sheet.Rotation, 1, 0, 0);
            var up = rotate(sheet.Rotation, 0, 1, 0);
            return new Point3D(sheet.Position.X + right.X * x + up.X * y, sheet.Position.Y + right.Y * x + up.Y * y, z);
        }

        private static Vector3D rotate(Rotation3D rotation, double x, double y, double z)
        {
            // Computes rotation · (x, y, z, 0) · rotation⁻¹, which turns the camera's local axis
            // into model space. The first three components of the result are that vector.
            var rotated = rotation.Multiply(new Rotation3D(x, y, z, 0)).Multiply(rotation.Invert());
            return new Vector3D(rotated.A, rotated.B, rotated.C);
        }
    }
}
