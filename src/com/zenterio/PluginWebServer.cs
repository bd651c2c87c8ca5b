/*
 * An HTTP server on localhost that the uploader app talks to. Commands are queued one at a time in
 * pendingResponse and handed out on GET. Alignment answers arrive by POST, are stored in
 * alignmentMessage, and their callback runs on the thread that called start. Requests are handled
 * one by one in a single background loop.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.zenterio.datamodel;
using Newtonsoft.Json;

namespace com.zenterio
{
    /// <summary>
    /// Local web server the uploader app polls: GET /command takes the queued command,
    /// POST /alignment hands back the user's alignment
    /// </summary>
    public class PluginWebServer
    {
        public const int PORT = 18766;

        private readonly HttpListener listener = new HttpListener();
        private SynchronizationContext uiContext;
        private Action onAlignmentAction;
        internal PluginServerResponse pendingResponse;
        public UnityToAutodeskMessage alignmentMessage;

        public PluginWebServer(bool startNow)
        {
            listener.Prefixes.Add("http://localhost:" + PORT + "/");
            if (startNow)
                start();
        }

        public void start()
        {
            // Captures the caller's context so the alignment callback is posted back to it,
            // normally the UI thread. Without a context, the base SynchronizationContext posts to
            // the thread pool.
            uiContext = SynchronizationContext.Current ?? new SynchronizationContext();
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                e.printStacktrace("Plugin web server could not start");
                // If Start fails, for example because the port is taken, no listen loop is started
                // and isServerRunning stays false.
                return;
            }

            Task.Run(listen);
        }

        public bool isServerRunning()
        {
            return listener.IsListening;
        }

        public void setOnAlignmentAction(Action action)
        {
            onAlignmentAction = action;
        }

        private async Task listen()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                try
                {
                    // A throwing handler turns into status 500. The response is closed either way,
                    // so the client is never left waiting.
                    answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    e.printStacktrace("Plugin web server request failed");
                    context.Response.StatusCode = 500;
                }

                context.Response.Close();
            }
        }

        private void answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var route = request.HttpMethod + " " + request.Url.AbsolutePath;
            if (route == "GET /command")
            {
                // Exchange takes the command and clears the slot in one step, so only one poll
                // ever receives a given command. The clearing is also what
                // handlePluginServerResponseAsync watches for.
                var command = Interlocked.Exchange(ref pendingResponse, null);
                if (command == null)
                {
                    // 204 tells the poller that nothing is queued.
                    response.StatusCode = 204;
                    return;
                }

                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(command));
                response.ContentType = "application/json";
                response.OutputStream.Write(body, 0, body.Length);
            }
            else if (route == "POST /alignment")
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    alignmentMessage = JsonConvert.DeserializeObject<UnityToAutodeskMessage>(reader.ReadToEnd());
                // The message is stored before the callback is posted, so the callback reads the
                // new alignmentMessage. The reply is the default 200 with an empty body.
                uiContext.Post(state => onAlignmentAction?.Invoke(), null);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
    }

    [Serializable]
    public class PluginServerResponse
    {
        /// <summary>
        /// 2 upload, 1 align
        /// </summary>
        public int mode;
        /// <summary>
        /// For the align command this holds the path of the rendered sheet image.
        /// </summary>
        public string pluginJsonPath;
        public string labelOrLocationCommand;
        public string pathToMetadataFile;
    }

    public static class PluginCommand
    {
        public const string COMMAND_UPLOAD_NORMAL = "upload";
        public const string COMMAND_ALIGN_SHEET = "align";
    }
}
