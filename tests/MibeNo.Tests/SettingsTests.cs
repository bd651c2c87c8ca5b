/*
 * Checks the settings dialog and how the saved camera height reaches the export. The first test
 * edits the Settings window, saves it, then checks settings.json, the lighting of the default
 * render style and the sliced level. Its finally block restores the 1.8 height and full lights so
 * later tests see those values. The second test opens a copy of the sample model with its unit
 * changed from meters to centimeters and expects the sliced level to be 100 times the camera
 * height.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.DocumentParts;
using com.zenterio;
using Xunit;
using Application = Autodesk.Navisworks.Api.Application;

public class SettingsTests
{
    [Fact]
    public void settingsDialogSavesCameraHeightAndLightsForTheExport()
    {
        Ui.run(async () =>
        {
            // This is the live settings object the dialog edits, which is why it can be checked
            // while typing and restored in finally.
            var settings = HbNavisworksAppManager.instance().GetUserSettings();
            try
            {
                Ui.execute("SettingsPlugin.OBDEMEX");
                var form = await Ui.window("Settings");
                var height = Ui.controls(form).OfType<TextBox>().Single();
                height.Text = "abc";
                // Text that does not parse leaves the height at its previous value.
                Assert.Equal(1.8, settings.cameraHeightFromBoundingBoxBottom, 5);
                height.Text = "1.5";
                Ui.controls(form).OfType<CheckBox>().Single().Checked = false;
                Ui.click(form, "Save");

                var saved = PersistentData.loadDefaultSettings<HbExporterSettings>("settings.json");
                Assert.Equal(1.5, saved.cameraHeightFromBoundingBoxBottom);
                Assert.False(saved.alwaysUseFullLights);
                Application.ActiveDocument.CurrentViewpoint.switchToDefaultViewpointRenderStyle();
                // With full lights turned off, the default render style uses the headlight.
                Assert.Equal(ViewpointLighting.Headlight, Application.ActiveDocument.CurrentViewpoint.ToViewpoint().Lighting);
                // The sample model is in meters, so the sliced level equals the 1.5 height.
                Assert.Equal(1.5, HbNavisworksAppManager.instance().getSlicedLevelInModelUnit());
            }
            finally
            {
                settings.cameraHeightFromBoundingBoxBottom = 1.8;
                settings.alwaysUseFullLights = true;
                settings.saveToFile();
            }
        });
    }

    [Fact]
    public void slicedLevelIsConvertedToTheModelUnits()
    {
        Ui.run(async () =>
        {
            var model = Path.Combine(Ui.folder, "centimetres.json");
            File.WriteAllText(model, File.ReadAllText(Path.Combine(Ui.folder, "sample-model.json")).Replace("\"Meters\"", "\"Centimeters\""));
            Application.ActiveDocument.OpenFile(model);
            var height = HbNavisworksAppManager.instance().GetUserSettings().cameraHeightFromBoundingBoxBottom;
            Assert.Equal(height * 100, HbNavisworksAppManager.instance().getSlicedLevelInModelUnit(), 5);
            await Task.Yield();
        });
    }
}
