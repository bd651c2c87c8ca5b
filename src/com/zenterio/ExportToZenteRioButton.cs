/*
 * Add-in command, bound to Alt+H, that exports sheets and 360° views. It first checks the
 * executing assembly with DebugBuild and runs the test runner; if the tests fail it returns -1 and
 * nothing is exported. Otherwise it starts an ObdemexExporter and reports any exception to Rollbar
 * through the app manager. Two private helpers exercise cubemap image creation and JSON saving in
 * folders under the DLL's directory.
 */
using System;
using System.Reflection;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.DocumentParts;
using Autodesk.Navisworks.Api.Automation;
using Autodesk.Navisworks.Api.Plugins;
using com.zenterio.datamodel;

namespace com.zenterio
{
    [Plugin("ExportToZenteRioButton", "OBDEMEX",
        DisplayName = "Export to ZenteRio",
        ToolTip = "Export sheets and 360° views to a ZenteRio project")]
    [AddInPlugin(AddInLocation.AddIn, Icon = "ObdemexUploader/upload_icon_16x16.png", 
        LargeIcon="ObdemexUploader/upload_icon_32x32.png",
        Shortcut = "Alt+H", ShortcutWindowTypes = "")]
    public class ExportToZenteRioButton: AddInPlugin
    {
        public override int Execute(params string[] parameters)
        {
            DebugBuild.checkThatDllWasJustBuilt(Assembly.GetExecutingAssembly());
            // The tests act as a gate: a failure stops the command here, before any exporter is
            // created.
            if (!this.RunAllTestsFoundInClassV2())
                return -1;// do not uplaod anything to zenterio.com if test fails
            
            try
            {
                var exporter = new ObdemexExporter();
                exporter.startExport();
            }
            catch (Exception ex)
            {
                ex.printStacktraceToRollbar();
            }

            // Returns 0 even when the export threw, because that failure was only reported to
            // Rollbar.
            return 0;
        }

        private static void testCreateCubemapImages()
        {
            try
            {
                var parentDir = IO.getDllFolder().getChildDir("TestCubeMap");
                // Clears the TestCubeMap folder first, so it holds only the images written by this
                // run.
                parentDir.DeleteV2();

                Application.ActiveDocument.CurrentViewpoint.createCubemapImages(parentDir);
            }
            catch (Exception e)
            {
                e.printStacktrace();
            }
        }

        private void testJsonSaveAndLoad()
        {
            var file = IO.getDllFolder().getChildDir("unitTests").getChild("jsonTest1.txt");
            var s1 = new Slide("Abc");
            IO.saveJson(file, s1);
            
            // Deletes the JSON file after saving it, so the helper leaves nothing behind in
            // unitTests.
            file.DeleteV2();
        }
    }
}
