using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace com.zenterio
{
    public static class HbExtensions
    {
        private const int RESPONSE_TIMEOUT_MS = 60000;

        /// <summary>
        /// A unique positive id
        /// </summary>
        public static long generateGuid()
        {
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
        }

        public static bool isProcessRunningByName(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }

        /// <summary>
        /// Activates the windows of the process when it is this one
        /// </summary>
        public static void BringProcessToFront(Process process)
        {
            if (process.Id != Process.GetCurrentProcess().Id)
                return;

            foreach (Form form in Application.OpenForms)
                form.Activate();
        }

        /// <summary>
        /// Starts the plug-in web server and, when it is not running, the app folder/exe
        /// </summary>
        public static void startUploaderAppIfNeeded(DirectoryInfo folder, Action onStarted, string exe, string args)
        {
            var server = HbNavisworksAppManager.instance().getPluginWebserver();
            if (!server.isServerRunning())
                server.start();

            if (!isProcessRunningByName(Path.GetFileNameWithoutExtension(exe)))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(folder.getChild(exe).fullPath(), args)
                    {
                        WorkingDirectory = folder.fullPath(),
                        UseShellExecute = false
                    });
                }
                catch (Exception e)
                {
                    e.printStacktrace("Could not start " + exe);
                }
            }

            onStarted?.Invoke();
        }

        /// <summary>
        /// Hands the response to the uploader's next poll; completes when it was taken
        /// </summary>
        public static async Task handlePluginServerResponseAsync(PluginWebServer server, PluginServerResponse response)
        {
            server.pendingResponse = response;
            for (var waited = 0; waited < RESPONSE_TIMEOUT_MS; waited += 100)
            {
                if (server.pendingResponse != response)
                    return;
                await Task.Delay(100);
            }

            new TimeoutException("The uploader did not take " + response.labelOrLocationCommand).printStacktrace();
        }
    }
}
