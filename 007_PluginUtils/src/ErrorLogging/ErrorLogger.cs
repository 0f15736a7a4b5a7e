using System;
using System.Net.Http;

namespace PluginUtils.ErrorLogging
{
    public class ErrorPackage
    {
        public string body { get; set; }

        public ErrorPackage(string errorLog)
        {
            body = errorLog;
        }
    }

    /// <summary>
    /// Generic error logger that sends error messages to a remote logging endpoint.
    /// Falls back to a local log file when sending fails.
    /// </summary>
    public static class Logger
    {
        private const string uri = "https://logging.example/prod/myresource/";

        /// <summary>
        /// Send an exception log to the remote endpoint
        ///     e      - exception: The exception that will be sent in the error log
        ///     appName - string:    Application name (e.g., AppNames.TorbeFen, AppNames.Chonk, AppNames.SpaceFill)
        ///     version - integer:   (optional) Addition version information that will be prepended to the error message.
        /// </summary>
        public static void LogError(Exception e, string appName, int version = 0)
        {
            LogError(ExceptionString(e), appName, version);
        }

        /// <summary>
        /// Send a message to the remote endpoint
        ///     message - string:  Message to be sent
        ///     appName - string:  Application name (e.g., AppNames.TorbeFen, AppNames.Chonk, AppNames.SpaceFill)
        ///     version - integer: (optional) Addition version information that will be prepended to the error message.
        /// </summary>
        public static void LogError(string message, string appName, int version = 0)
        {
            // The version prefix goes only to the remote message; the local fallback gets the
            // plain message.
            string versionMessage = $"version {version} - " + message;
            try
            {
                var httpClient = new HttpClient();
                // Caps the blocking wait at 10 seconds so an unreachable endpoint delays the
                // caller by that much at most.
                httpClient.Timeout = TimeSpan.FromSeconds(10);
                string json = Utils.IO.Serialize(new ErrorPackage(versionMessage), true);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                // Wait throws on a failed or timed-out post, and that exception is discarded here;
                // reading Result then throws again into the outer catch, which routes the message
                // to the local log.
                var postTask = System.Threading.Tasks.Task.Run(() => httpClient.PostAsync(uri, content));
                try
                {
                    postTask.Wait();
                }
                catch (Exception)
                {
                }
                var _ = postTask.Result;
            }
            catch (Exception)
            {
                // The local log is only the fallback: a successful post writes nothing to disk.
                LogErrorLocal(message, appName);
            }
        }

        private static void LogErrorLocal(string message, string appName)
        {
            try
            {
                // The file sits in a per-application folder, so appName should be one of the
                // AppNames constants.
                string logFile = System.IO.Path.Combine(Utilities.GetAppDataDirectoryApp(appName), "log.txt");
                string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string log = dt + " - " + message;
                Utils.IO.WriteFile(logFile, log);
            }
            catch
            {
            }
        }

        private static string ExceptionString(Exception e)
        {
            return e.ToString();
        }
    }
}
