/*
 * Exercises the debug and helper plug-ins inside Ui.run, which opens the sample model on the
 * shared UI thread before each scenario. It covers the dynamic DLL loader, the relative sheet
 * position of 360 views, which saved viewpoints count as 360 views, the example render plug-in and
 * the camera rotation tool. Each test starts a plug-in by id or calls a helper directly, lets Ui
 * answer the dialogs it opens, and then checks returned values, saved viewpoints, pixels or
 * written files.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using com.zenterio;
using com.zenterio.tests;
using Xunit;
using Application = Autodesk.Navisworks.Api.Application;

public class DebugToolTests
{
    [Fact]
    public void dllLoaderExecutesThePluginOnce()
    {
        Ui.run(async () =>
        {
            // The loader gets this test assembly's own path, so a successful call goes through the
            // loader into the settings plug-in: it returns true with code 0, and the Settings
            // window must then appear.
            var dll = typeof(Log).Assembly.Location;
            int returnCode;
            Assert.True(new DynamicDllLoaderAddInPlugin().loadDynamicDllIfNeeded("SettingsPlugin.OBDEMEX", dll, new string[0], out returnCode));
            Assert.Equal(0, returnCode);
            await Ui.window("Settings");

            // The marker stops a call that came through the loader; a wrong path loads nothing.
            Assert.False(new DynamicDllLoaderAddInPlugin().loadDynamicDllIfNeeded("SettingsPlugin.OBDEMEX", dll,
                new[] { "dynamicallyLoadedViaDllLoaderPlugin" }, out returnCode));
            // An unknown plug-in id with a DLL path that does not exist returns false and sets the
            // return code to -2.
            Assert.False(new DynamicDllLoaderAddInPlugin().loadDynamicDllIfNeeded("Missing.OBDEMEX", "missing.dll", new string[0], out returnCode));
            Assert.Equal(-2, returnCode);
        });
    }

    [Fact]
    public void relativeSheetPositionsOfThePreselected360Views()
    {
        Ui.run(async () =>
        {
            // The selection dialog is modal, so the click must be queued before the plug-in runs;
            // otherwise ExecuteAddInPlugin would wait on the open dialog.
            Ui.whenShown("360 Image Selection", form => Ui.click(form, "OK"));
            Assert.Equal(0, Application.Plugins.ExecuteAddInPlugin("TestRelSheetPosOfViewPointCalculationButton.OBDEMEX"));

            Ui.view("Plan Level 1").showAsCurrentViewpoint();
            // The direct call shows the same modal dialog, so it needs its own queued OK; the
            // views come back in the order asserted below.
            Ui.whenShown("360 Image Selection", form => Ui.click(form, "OK"));
            var views = DataModelHelper.letUserSelect360Views(SavedItemHelper.getAllViewPoints(SavedItemHelper.getRootFolder()));
            Assert.Equal(new[] { "360 Lobby", "360 Office", "360 Hall" }, views.Select(v => v.DisplayName));
            // The position is relative to the current view, which is why Plan Level 1 is made
            // current first; the expected fractions are checked to five decimals.
            var lobby = Application.ActiveDocument.ActiveView.getRelative2dPosOf(views[0]);
            Assert.Equal(0.21875, lobby.X, 5);
            Assert.Equal(0.65625, lobby.Y, 5);

            // Outside the sheet both give null.
            Ui.view("Plan East Wing").showAsCurrentViewpoint();
            Assert.Null(Application.ActiveDocument.ActiveView.getRelative2dPosOf(views[0]));
            Assert.Null(Application.ActiveDocument.ActiveView.getRelative2dPosOfV2(views[0]));
            await Task.Yield();
        });
    }

    [Fact]
    public void savedViewpointRules()
    {
        Ui.run(async () =>
        {
            // A group above the limit is skipped; orthographic views are no 360 views.
            var big = SavedItemHelper.getOrAddRootFolder("Big");
            // Each of the 41 copies carries a 360 name and the 360 Hall viewpoint, so only the
            // size of the group can keep them out.
            for (var i = 0; i < 41; i++)
                big.addChild(new SavedViewpoint(Ui.view("360 Hall").Viewpoint) { DisplayName = "360 Big " + i });
            // The folder must really hold all 41 for the exclusion check below to mean anything.
            Assert.Equal(41, big.Children.Count);
            Assert.DoesNotContain(SavedItemHelper.getAllViewPoints(SavedItemHelper.getRootFolder()), v => v.DisplayName.StartsWith("360 Big"));

            var plan = Ui.view("Plan Level 1");
            // Giving the plan a 360 name shows that the name alone does not make a view count as a
            // 360 view.
            plan.DisplayName = "360 Plan";
            Assert.False(plan.isProbablyA360View());
            Assert.True(Ui.view("360 Hall").isProbablyA360View());
            await Task.Yield();
        });
    }

    [Fact]
    public void renderPluginDrawsCylinderAndSphere()
    {
        Ui.run(async () =>
        {
            Ui.view("Plan Level 1").showAsCurrentViewpoint();
            var activeView = Application.ActiveDocument.ActiveView;
            // The bitmap has the active view's size, so view coordinates from ProjectPoint index
            // its pixels directly.
            using (var image = new Bitmap(activeView.Width, activeView.Height))
            {
                new ExampleRenderPlugin().Render(activeView, new Autodesk.Navisworks.Api.Graphics(activeView, image));
                var cylinder = activeView.ProjectPoint(new Point3D(0, 0, 10), true, true);
                var sphere = activeView.ProjectPoint(new Point3D(20, 20, 0), true, true);
                // The cylinder is sampled 5 pixels right of and 5 pixels above its projected
                // point, because image Y grows downward; the sphere is sampled at its projected
                // point.
                Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 255), image.GetPixel((int) cylinder.X + 5, (int) cylinder.Y - 5));
                Assert.Equal(System.Drawing.Color.FromArgb(128, 128, 128), image.GetPixel((int) sphere.X, (int) sphere.Y));
            }

            await Task.Yield();
        });
    }

    [Fact]
    public void cameraRotationToolAppliesTheEditedEulerAngles()
    {
        Ui.run(async () =>
        {
            // Converting (10, -20, 30) degrees to a rotation and back must give the same angles to
            // six decimals, so the two conversions are inverses for these values.
            var rotation = new Vector3D(10, -20, 30).eulerDegreesToRotation();
            Assert.Equal(new[] { 10.0, -20, 30 }, new[] { rotation.ToEulerDegreesV2().X, rotation.ToEulerDegreesV2().Y, rotation.ToEulerDegreesV2().Z }.Select(a => System.Math.Round(a, 6)));

            var image = IO.getDllFolder().getChild("TestImage1.png");
            // The image is deleted first, so the File.Exists check at the end shows that
            // testCamRotation wrote it again.
            image.DeleteV2();
            TestAndFindViewPointRotations.testCamRotation();
            // The rotation tool's window has an empty title.
            var form = await Ui.window("");
            // The plan looks straight down: (0, 0, 0). Each field keeps the other fields' edits.
            Ui.controls(form).OfType<TextBox>().First().Text = "10";
            // Only the first and last boxes are edited, so the middle angle stays 0 and the camera
            // should end at (10, 0, 30).
            Ui.controls(form).OfType<TextBox>().Last().Text = "30";
            Ui.click(form, "Rotate camera");

            var euler = Application.ActiveDocument.CurrentViewpoint.ToViewpoint().Rotation.ToEulerDegreesV2();
            Assert.Equal(new[] { 10.0, 0, 30 }, new[] { euler.X, euler.Y, euler.Z }.Select(a => System.Math.Round(a, 6)));
            Assert.True(File.Exists(image.FullName));
        });
    }
}
