using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using com.zenterio;
using Newtonsoft.Json;
using Xunit;
using Application = Autodesk.Navisworks.Api.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host and the user: runs scenarios on one UI thread with a WinForms message loop, as the
/// host runs plug-ins, and finds, fills and clicks the plug-in's windows.
/// </summary>
static class Ui
{
    static readonly SynchronizationContext context = startUiThread();
    public static readonly string folder = Path.GetDirectoryName(typeof(Ui).Assembly.Location);

    static SynchronizationContext startUiThread()
    {
        SynchronizationContext ui = null;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            ui = new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            ready.Set();
            System.Windows.Forms.Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        Application.Plugins.AddPluginAssembly(typeof(Log).Assembly.Location);
        return ui;
    }

    /// <summary>
    /// Runs the scenario on the UI thread with the sample model open and no unfinished export
    /// </summary>
    public static void run(Func<Task> scenario)
    {
        var done = new TaskCompletionSource<bool>();
        context.Post(async state =>
        {
            try
            {
                Application.ActiveDocument.OpenFile(Path.Combine(folder, "sample-model.json"));
                forgetUnfinishedExport();
                await scenario();
                done.SetResult(true);
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
            finally
            {
                foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                    form.Close();
            }
        }, null);
        Assert.True(done.Task.Wait(TimeSpan.FromMinutes(5)), "timed out");
    }

    public static void forgetUnfinishedExport()
    {
        DataModelHelper.GetObdemexFolder().getChild("obdemexUploadInProgress.json").DeleteV2();
    }

    public static SavedViewpoint view(string name)
    {
        return SavedItemHelper.getAllViewPoints(SavedItemHelper.getRootFolder()).Single(v => v.DisplayName == name);
    }

    public static void execute(string pluginId)
    {
        Application.Plugins.ExecuteAddInPlugin(pluginId);
    }

    public static async Task<T> until<T>(Func<T> find) where T : class
    {
        for (var i = 0; i < 2400; i++)
        {
            var found = find();
            if (found != null)
                return found;
            await Task.Delay(50);
        }

        throw new TimeoutException();
    }

    public static Task<Form> window(string title)
    {
        return until(() => System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible));
    }

    /// <summary>
    /// Does what the user does in a window once it shows; for modal windows, call it before opening them
    /// </summary>
    public static void whenShown(string title, Action<Form> userAction)
    {
        context.Post(async state => userAction(await window(title)), null);
    }

    /// <summary>
    /// Closes a message once it shows; the result tells whether it showed
    /// </summary>
    public static Func<bool> closeWhenShown(string title)
    {
        var shown = false;
        whenShown(title, form =>
        {
            shown = true;
            form.Close();
        });
        return () => shown;
    }

    public static IEnumerable<Control> controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(controls(c)));
    }

    public static void click(Form form, string button)
    {
        controls(form).OfType<Button>().First(b => b.Text == button).PerformClick();
    }

    /// <summary>
    /// Checks the named viewpoints in a TreeFormCheckBox and clicks OK
    /// </summary>
    public static async Task select(string title, params string[] names)
    {
        var form = await window(title);
        foreach (var node in nodes(controls(form).OfType<TreeView>().Single().Nodes))
            node.Checked = names.Contains(node.Text);
        click(form, "OK");
    }

    static IEnumerable<TreeNode> nodes(TreeNodeCollection collection)
    {
        return collection.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(nodes(n.Nodes)));
    }

    /// <summary>
    /// What the uploader does: takes the plug-in server's command
    /// </summary>
    public static Task<PluginServerResponse> command()
    {
        return until(() =>
        {
            using (var client = new WebClient())
                return JsonConvert.DeserializeObject<PluginServerResponse>(client.DownloadString("http://localhost:" + PluginWebServer.PORT + "/command"));
        });
    }
}
