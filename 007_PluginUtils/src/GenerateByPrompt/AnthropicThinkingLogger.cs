/*
 * Turns an Anthropic response body, or a plain message, into a text report headed by the current
 * time and the requested model, and writes each report to its own new file. Both public entry
 * points build the text through BuildResponseLog or BuildMessageLog, which start from
 * CreateBaseLog, then pass it to WriteLogFile. Every exception on that path is swallowed, so the
 * caller never sees a failure. Thinking text is extracted by AnthropicContentReader.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PluginUtils.GenerateByPrompt
{
    /// <summary>
    /// Writes Anthropic thinking blocks to timestamped troubleshooting files.
    /// </summary>
    internal static class AnthropicThinkingLogger
    {
        /// <summary>
        /// Subfolder under the assembly directory that holds every report file.
        /// </summary>
        private const string logFolderName = "GenerateByPromptThinking";

        public static void WriteResponseLog(string requestedModel, string responseBody)
        {
            try
            {
                WriteLogFile(BuildResponseLog(requestedModel, responseBody));
            }
            catch
            {
                // Thinking logs are only for troubleshooting. They must never affect the caller.
            }
        }

        public static void WriteMessageLog(string requestedModel, string message)
        {
            try
            {
                WriteLogFile(BuildMessageLog(requestedModel, message));
            }
            catch
            {
            }
        }

        private static string BuildResponseLog(string requestedModel, string responseBody)
        {
            StringBuilder log = CreateBaseLog(requestedModel);

            JObject responseObject;
            // An unparseable body still yields a report, holding the innermost parse error message
            // and the raw body.
            try
            {
                responseObject = JObject.Parse(responseBody);
            }
            catch (Exception ex)
            {
                log.AppendLine("Could not parse Anthropic response JSON: " + ex.GetBaseException().Message);
                log.AppendLine();
                log.AppendLine("Raw response:");
                log.AppendLine(responseBody);
                return log.ToString();
            }

            // A missing property indexes as null, so its line ends right after the label.
            log.AppendLine("response_id: " + responseObject["id"]);
            log.AppendLine("response_model: " + responseObject["model"]);
            log.AppendLine("stop_reason: " + responseObject["stop_reason"]);
            log.AppendLine();

            JArray content = responseObject["content"] as JArray;
            int thinkingBlockCount = AnthropicContentReader.CountThinkingBlocks(content);
            var thinkingBlocks = AnthropicContentReader.ReadThinkingBlocks(content);

            // The block count and the readable texts are both needed to tell "blocks with no
            // readable text" apart from "no blocks at all".
            if (!thinkingBlocks.Any())
            {
                log.AppendLine(
                    thinkingBlockCount > 0
                    ? "Thinking blocks were returned, but no readable thinking text was included."
                    : "No thinking blocks were returned in this response.");
                return log.ToString();
            }

            // Blocks are numbered from 1. For example, two blocks produce the headings "Thinking
            // block 1:" and "Thinking block 2:", and each block is followed by a blank line.
            for (int i = 0; i < thinkingBlocks.Count; i++)
            {
                log.AppendLine("Thinking block " + (i + 1) + ":");
                log.AppendLine(thinkingBlocks[i]);
                log.AppendLine();
            }

            return log.ToString();
        }

        private static string BuildMessageLog(string requestedModel, string message)
        {
            StringBuilder log = CreateBaseLog(requestedModel);
            log.AppendLine(message);
            return log.ToString();
        }

        private static StringBuilder CreateBaseLog(string requestedModel)
        {
            StringBuilder log = new StringBuilder();
            log.AppendLine("timestamp: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            log.AppendLine("requested_model: " + requestedModel);
            log.AppendLine();
            return log;
        }

        private static void WriteLogFile(string contents)
        {
            // Millisecond precision in the file name keeps reports written within the same second
            // as separate files.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
            string directory = Path.Combine(Utilities.GetAssemblyDirectory(), logFolderName);
            // CreateDirectory succeeds when the folder already exists, so it runs on every write
            // without a prior check.
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "anthropic-thinking-" + timestamp + ".txt"), contents);
        }
    }
}
