/*
 * Tests the sheet alignment plug-in, which imports a sheet's waypoints as saved viewpoints, and
 * checks that the 2D alignment transforms invert correctly. align() plays the uploader: it takes
 * the align command from the plug-in server, adds the rendered sheet's pixel size to
 * alignment.json and posts the result back. The plug-in then fills the HB 360 Views folder. The
 * linking test checks names, a guid, camera positions at the sliced level, projection, view
 * direction and slide ids, and that linking a second time adds nothing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autodesk.Navisworks.Api;
using com.zenterio;
using com.zenterio.datamodel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class ImporterTests
{
    /// <summary>
    /// What the uploader does: answers the alignment command with the user's alignment
    /// </summary>
    static async Task align()
    {
        var command = await Ui.command();
        Assert.Equal(1, command.mode);
        Assert.Equal(PluginCommand.COMMAND_ALIGN_SHEET, command.labelOrLocationCommand);
        var alignment = JObject.Parse(File.ReadAllText(Path.Combine(Ui.folder, "alignment.json")));
        // The pixel size is read from the sheet image that the command points to, so the posted
        // alignment matches the rendered sheet.
        using (var sheet = Image.FromFile(command.pluginJsonPath))
        {
            alignment["pluginSheetWidthInPixel"] = sheet.Width;
            alignment["pluginSheetHeightInPixel"] = sheet.Height;
        }

        using (var client = new WebClient())
            client.UploadString("http://localhost:" + PluginWebServer.PORT + "/alignment", alignment.ToString());
    }

    [Fact]
    public void linkingASheetImportsItsWaypointsAsViewpoints()
    {
        Ui.run(async () =>
        {
            // No sheet ticked: the user is told.
            var told = Ui.closeWhenShown("No sheet selected");
            Ui.execute("SheetAlignmentButton.OBDEMEX");
            await Ui.select("Sheet Selection");
            Assert.True(told());

            Ui.execute("SheetAlignmentButton.OBDEMEX");
            await Ui.select("Sheet Selection", "Plan Level 1");
            await align();
            // The folder and its children appear only after the alignment is posted, so both are
            // polled.
            var folder = await Ui.until(() => SavedItemHelper.getRootFolder().getChildByDisplayName<FolderItem>("HB 360 Views"));
            await Ui.until(() => folder.Children.Count == 3 ? folder : null);

            var views = folder.Children.Cast<SavedViewpoint>().ToList();
            Assert.Equal(new[] { "Zenterio Kitchen", "Zenterio Stairs", "Zenterio Roof Access" }, views.Select(v => v.DisplayName));
            Assert.Equal(new Guid("a1b2c3d4-0000-4000-8000-000000009002"), views[1].Guid);
            // The waypoints lie at (10, 20), (20, 10) and (35, 25); the camera stands on them,
            // looking along -X.
            var z = HbNavisworksAppManager.instance().getSlicedLevelInModelUnit();
            // All three cameras stand at the same height, the sliced level in model units.
            var expected = new[] { new[] { 10, 20, z }, new[] { 20, 10, z }, new[] { 35, 25, z } };
            for (var i = 0; i < 3; i++)
            {
                var position = views[i].Viewpoint.Position;
                Assert.Equal(expected[i], new[] { position.X, position.Y, position.Z }, new Tolerance());
                Assert.Equal(ViewpointProjection.Perspective, views[i].Viewpoint.Projection);
                Assert.Equal(-1, views[i].Viewpoint.Rotation.getViewDirection().X, 5);
                // Slide ids run 9001, 9002, 9003 in the same order as the viewpoints.
                Assert.Equal(9001 + i, HbNavisworksAppManager.instance().getSlideIdFromViewpoint(views[i]));
            }

            // Linking again adds no viewpoint whose guid is saved already.
            Ui.execute("SheetAlignmentButton.OBDEMEX");
            await Ui.select("Sheet Selection", "Plan Level 1");
            await align();
            // There is nothing new to poll for, so the test waits a fixed second and then expects
            // the count to still be 3.
            await Task.Delay(1000);
            Assert.Equal(3, folder.Children.Count);
        });
    }

    [Fact]
    public void inverseAlignmentMapsAWaypointBackToTheSheetPixel()
    {
        var angle = Math.PI / 6;
        // The local-to-world transform scales by 0.02, rotates 30° and shifts by (12, -7); the
        // world-to-local one rotates 90°, scales by 3 and shifts by (40, 5). Undoing them in
        // reverse order must give the pixel back to six decimals.
        var localToWorld = new Matrix2
        {
            m00 = 0.02 * Math.Cos(angle), m01 = -0.02 * Math.Sin(angle), m02 = 12,
            m10 = 0.02 * Math.Sin(angle), m11 = 0.02 * Math.Cos(angle), m12 = -7
        };
        var worldToLocal = new Matrix2 { m00 = 0, m01 = -3, m02 = 40, m10 = 3, m11 = 0, m12 = 5 };
        var pixel = new Vector2d(1234, 567);
        var waypoint = worldToLocal.transformPoint(localToWorld.transformPoint(pixel));

        var back = localToWorld.inverse().transformPoint(worldToLocal.inverse().transformPoint(waypoint));
        Assert.Equal(1234, back.x, 6);
        Assert.Equal(567, back.y, 6);
    }

    /// <summary>
    /// Doubles count as equal within 1e-6. Every hash is 0, so anything that hashes the values
    /// falls back to Equals.
    /// </summary>
    class Tolerance : System.Collections.Generic.IEqualityComparer<double>
    {
        public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-6;
        public int GetHashCode(double value) => 0;
    }
}
