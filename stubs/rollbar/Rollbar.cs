// Stand-in for the error-reporting client (Rollbar): each report is appended to rollbar.log beside
// the plug-in and written to the console. Nothing is sent anywhere.
using System;
using System.IO;

namespace rollbar
{
    public class Rollbar
    {
        private readonly string codeVersion;

        public Rollbar(string accessToken, string codeVersion)
        {
            this.codeVersion = codeVersion;
        }

        public void TrackException(Exception exception, bool blocking)
        {
            report("exception", exception.ToString());
        }

        public void TrackError(string error, bool blocking)
        {
            report("error", error);
        }

        private void report(string level, string text)
        {
            var line = DateTime.Now.ToString("s") + " [" + codeVersion + "] " + level + ": " + text;
            Console.Error.WriteLine(line);
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(typeof(Rollbar).Assembly.Location), "rollbar.log"), line + Environment.NewLine);
        }
    }
}
