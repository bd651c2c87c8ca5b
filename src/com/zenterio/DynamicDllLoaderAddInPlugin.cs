/*
 * Add-in command that opens a window where the user can edit a plugin id and a DLL path. Pressing
 * "Load DLL" passes both values and the command's parameters to
 * DynamicNavisworksDllLoader.loadDynamicDllIfNeeded. The text inputs write straight into the
 * plugin's fields, so edited values stay on this plugin instance for later runs of the command.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;

namespace com.zenterio
{
[Plugin("DynamicDllLoaderAddInPlugin", "OBDEMEX", DisplayName = "Load DLL")]
[AddInPlugin(AddInLocation.AddIn)]
public class DynamicDllLoaderAddInPlugin : AddInPlugin
{
    private string pluginId = "HbExporterAddInPlugin.OBDEMEX";
    private string pluginFilePath = @"C:\Users\devuser\workspace\navisworks-plugin\MibeNo\MibeNo\bin\Debug\MibeNo.dll";

    #region public interface
    /// <summary>
    /// Returns 0 as soon as the window is built; the DLL is loaded later, from the button handler,
    /// not during Execute.
    /// </summary>
    public override int Execute(params string[] parameters)
    {
        new DllLoaderUi(this, ()=>
        {
            // The loader's exit code is discarded; only its boolean result matters, and the window
            // uses it to decide whether to close.
            int exitCode;
            return DynamicNavisworksDllLoader.loadDynamicDllIfNeeded(this, pluginId, pluginFilePath, parameters, out exitCode);
        });
        return 0;
    }
    #endregion public interface
    #region Ui code
    private class DllLoaderUi : Form
        {
            public DllLoaderUi(DynamicDllLoaderAddInPlugin model, Func<bool> loadDllRequest)
            {
                Text = "Load DLL";
                var panel = ((Control) this).addVerticalPanel(4, 4);
                panel.addLabel("Load DLL", 1.2f);
                panel.addLabel("pluginId");
                panel.addTextInput(model.pluginId, newVal =>
                {
                    model.pluginId = newVal;
                    return true;
                }).Width = 450;
                panel.addLabel("pluginFilePath");
                panel.addTextInput(model.pluginFilePath, newVal =>
                {
                    model.pluginFilePath = newVal;
                    return true;
                }).Width = 900;

                var horizontalPanel = panel.addHorizontalPanel(4, 4, false);
                horizontalPanel.addButton("Cancel", b => Close());
                horizontalPanel.addButton("Load DLL", b =>
                {
                    // On a false result the window stays open, so the user can correct the id or
                    // path and press the button again.
                    if (loadDllRequest())
                        Close();
                });

                this.showInNewWindow(true);
            }
        }
    #endregion Ui code
}   
}
