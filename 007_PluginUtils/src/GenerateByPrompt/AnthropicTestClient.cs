/*
 * Calls the Anthropic Messages API synchronously to turn geometry text and a user request into
 * room polygon JSON. Every request carries the same system prompt, adaptive thinking settings and
 * a JSON schema that requires a rooms array, whether it comes from the floor plan methods or from
 * CallModel. The public overloads all narrow down to the four-out TryCallModel. That method reads
 * the API key from the environment, posts through one shared HttpClient, logs the raw response
 * body and hands it to TryReadContent. Results come back as out strings: the answer text, any
 * thinking summary, and an error message covering HTTP errors, timeouts, truncation and refusals.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Utils;

namespace PluginUtils.GenerateByPrompt
{
    public static class AnthropicTestClient
    {
        private const string apiKeyEnvironmentVariable = "ANTHROPIC_API_KEY";
        private const string uri = "https://api.anthropic.com/v1/messages";
        private const string model = "claude-fable-5";
        private const string anthropicVersion = "2023-06-01";
        /// <summary>
        /// Used both as the HttpClient timeout and in the timeout error message, so the two stay
        /// consistent.
        /// </summary>
        private const int timeoutSeconds = 600;
        /// <summary>
        /// Sent as max_tokens. Thinking and answer share this budget, and running out shows up in
        /// TryReadContent as the max_tokens stop reason.
        /// </summary>
        private const int maxTokens = 16000;
        /// <summary>
        /// Sent as the system field of every request, so replies to plain CallModel prompts are
        /// also steered to the rooms JSON shape.
        /// </summary>
        private const string systemPrompt = "You are a floor plan generator for apartment layouts. You receive input geometry and a natural-language user request. Use the geometry as hard constraints and the request as design intent. Coordinates are local XY coordinates in millimeters. Divide the full boundary into separate room polygons with no gaps and no overlaps. Every room polygon must be inside the boundary, counter-clockwise, and must not repeat the first point at the end. Use only axis-aligned orthogonal room edges; do not use diagonal or curved walls. Use integer millimeter coordinates only. Return rooms only; do not return doors, furniture, fixtures, windows, openings, wall objects, comments, or markdown. The rooms array must never be empty. Respect explicit room counts, room areas, language, and connectivity from the user request. Put rooms that normally need daylight, such as bedrooms and living spaces, on facade/window-capable lines where possible. For now, consider all polygons to be center lines, you don't have to care about wall thicknesses. The entrance point or line marks the public entry into the apartment. Prefer normal apartment proportions and practical circulation. Return only valid JSON with this shape: {\"rooms\":[{\"name\":\"string\",\"type\":\"string\",\"polygon\":[[x,y],[x,y]]}]}. If exact satisfaction is impossible, return the closest valid layout without explanation.";

        /// <summary>
        /// A single static client serves all calls; its timeout is fixed when CreateClient builds
        /// it.
        /// </summary>
        private static readonly HttpClient client = CreateClient();

        /// <summary>
        /// Success and failure both come back as one string, either the model text or the error
        /// message. Use TryGenerateFloorPlan to tell them apart.
        /// </summary>
        public static string GenerateFloorPlan(string geometryText, string userPrompt)
        {
            if (TryGenerateFloorPlan(geometryText, userPrompt, out string text, out string errorMessage))
                return text;

            return errorMessage;
        }

        public static bool TryGenerateFloorPlan(string geometryText, string userPrompt, out string text, out string errorMessage)
        {
            return TryGenerateFloorPlan(geometryText, userPrompt, out text, out string thinkingText, out errorMessage);
        }

        public static bool TryGenerateFloorPlan(string geometryText, string userPrompt, out string text,
            out string thinkingText, out string errorMessage)
        {
            // Wraps the geometry and the request in the labeled prompt from BuildFloorPlanPrompt
            // before calling the model.
            return TryCallModel(BuildFloorPlanPrompt(geometryText, userPrompt), out text, out thinkingText, out errorMessage);
        }

        /// <summary>
        /// Same single-string pattern as GenerateFloorPlan, but for a prompt sent as given.
        /// </summary>
        public static string CallModel(string prompt)
        {
            if (TryCallModel(prompt, out string text, out string errorMessage))
                return text;

            return errorMessage;
        }

        public static bool TryCallModel(string prompt, out string text, out string errorMessage)
        {
            return TryCallModel(prompt, out text, out _, out errorMessage);
        }

        public static bool TryCallModel(string prompt, out string text, out string thinkingText, out string errorMessage)
        {
            // All outs start empty, so every return path leaves them non-null, including the early
            // and failing ones.
            text = "";
            thinkingText = "";
            errorMessage = "";

            string apiKey = GetApiKey();
            // The key check comes before any serialization or network work, so a missing key fails
            // at once with setup instructions.
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                errorMessage = "Set the ANTHROPIC_API_KEY environment variable as a user or system variable, then restart Revit.";
                return false;
            }

            try
            {
                // The anonymous type's member names become the JSON field names of the request, so
                // renaming a member changes what the API receives.
                string requestBody = IO.Serialize(new
                {
                    model,
                    max_tokens = maxTokens,
                    system = systemPrompt,
                    thinking = CreateThinkingConfig(),
                    output_config = CreateOutputConfig(),
                    messages = new[]
                    {
                        new
                        {
                            role = "user",
                            content = prompt
                        }
                    }
                }, false);

                using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    request.Headers.Add("x-api-key", apiKey);
                    request.Headers.Add("anthropic-version", anthropicVersion);
                    request.Content = new StringContent(requestBody, Encoding.UTF8, "application/json");

                    // GetAwaiter().GetResult() blocks the caller and rethrows the original
                    // exception instead of an AggregateException, which lets the catch clauses
                    // below match TaskCanceledException directly.
                    HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                    string responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is logged before the status check, so error replies are recorded as
                    // well as successful ones.
                    AnthropicThinkingLogger.WriteResponseLog(model, responseBody);

                    // A non-success status does not throw; it is turned into a message here, using
                    // the API's own error text when the body has one.
                    if (!response.IsSuccessStatusCode)
                    {
                        errorMessage = CreateApiErrorMessage((int)response.StatusCode, responseBody);
                        return false;
                    }

                    return TryReadContent(responseBody, out text, out thinkingText, out errorMessage);
                }
            }
            catch (OperationCanceledException)
            {
                // The HttpClient timeout surfaces as TaskCanceledException, which derives from
                // OperationCanceledException. This clause must stay ahead of the general catch so
                // that a timeout gets its own message.
                errorMessage = "Anthropic API call timed out or was canceled after " + timeoutSeconds + " seconds.";
                AnthropicThinkingLogger.WriteMessageLog(model, errorMessage);
                return false;
            }
            catch (Exception ex)
            {
                // Reports the message of the innermost exception and logs it, like the timeout
                // case.
                errorMessage = "Anthropic API call failed: " + ex.GetBaseException().Message;
                AnthropicThinkingLogger.WriteMessageLog(model, errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Checks the process, user and machine scopes in that order and returns the first
        /// non-blank value, trimmed. Returns an empty string when none is set.
        /// </summary>
        private static string GetApiKey()
        {
            foreach (EnvironmentVariableTarget target in new[]
                     {
                         EnvironmentVariableTarget.Process,
                         EnvironmentVariableTarget.User,
                         EnvironmentVariableTarget.Machine
                     })
            {
                string value = Environment.GetEnvironmentVariable(apiKeyEnvironmentVariable, target);
                if (!string.IsNullOrWhiteSpace(value))
                    return value.Trim();
            }

            return "";
        }

        private static HttpClient CreateClient()
        {
            return new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };
        }

        /// <summary>
        /// Example: geometry "A" and request "B" give "geometry:\nA\n\nrequest:\nB".
        /// </summary>
        private static string BuildFloorPlanPrompt(string geometryText, string userPrompt)
        {
            return "geometry:\n" + geometryText + "\n\nrequest:\n" + userPrompt;
        }

        /// <summary>
        /// Builds output_config: an effort level plus a json_schema format. The schema requires a
        /// rooms array whose items have exactly name, type and polygon, with polygon as an array of
        /// integer arrays; additionalProperties false rejects any other field. A non-empty rooms
        /// array and two-value coordinate pairs are asked for only in the descriptions and the
        /// system prompt.
        /// </summary>
        private static object CreateOutputConfig()
        {
            return new
            {
                effort = "xhigh",
                format = new
                {
                    type = "json_schema",
                    schema = new
                    {
                        type = "object",
                        properties = new
                        {
                            rooms = new
                            {
                                type = "array",
                                description = "Non-empty array of generated apartment rooms. Include one room for every requested space.",
                                items = new
                                {
                                    type = "object",
                                    properties = new
                                    {
                                        name = new
                                        {
                                            type = "string",
                                            description = "Room name to assign in Revit, for example Schlafzimmer 1."
                                        },
                                        type = new
                                        {
                                            type = "string",
                                            description = "Room category, for example bedroom, bathroom, living_kitchen, storage, or hall."
                                        },
                                        polygon = new
                                        {
                                            type = "array",
                                            description = "Room boundary as coordinate pairs in millimeters, without repeating the first point.",
                                            items = new
                                            {
                                                type = "array",
                                                items = new
                                                {
                                                    type = "integer"
                                                }
                                            }
                                        }
                                    },
                                    required = new[] { "name", "type", "polygon" },
                                    additionalProperties = false
                                }
                            }
                        },
                        required = new[] { "rooms" },
                        additionalProperties = false
                    }
                }
            };
        }

        /// <summary>
        /// Requests adaptive thinking with summarized display. The summaries come back as thinking
        /// blocks, which TryReadContent collects into thinkingText.
        /// </summary>
        private static object CreateThinkingConfig()
        {
            return new
            {
                type = "adaptive",
                display = "summarized"
            };
        }

        /// <summary>
        /// Example: status 401 with a body whose error.message is "bad key" gives "Anthropic API
        /// error 401: bad key". Without such a message, the raw body follows the status instead.
        /// </summary>
        private static string CreateApiErrorMessage(int statusCode, string responseBody)
        {
            string apiError = ReadErrorMessage(responseBody);
            if (!string.IsNullOrWhiteSpace(apiError))
                return "Anthropic API error " + statusCode + ": " + apiError;

            return "Anthropic API error " + statusCode + ": " + responseBody;
        }

        /// <summary>
        /// A parse failure, a body that is not an object, or an error field without a message all
        /// give an empty string, which sends CreateApiErrorMessage to its raw-body fallback.
        /// </summary>
        private static string ReadErrorMessage(string responseBody)
        {
            try
            {
                return JObject.Parse(responseBody)["error"]?["message"]?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Succeeds only when the response has at least one non-blank text block. Text blocks are
        /// joined with single newlines, while thinking blocks are joined with blank lines and kept
        /// even when the call fails.
        /// </summary>
        private static bool TryReadContent(string responseBody, out string text, out string thinkingText, out string errorMessage)
        {
            text = "";
            thinkingText = "";
            errorMessage = "";

            JObject response;
            try
            {
                response = JObject.Parse(responseBody);
            }
            catch (Exception ex)
            {
                errorMessage = "Could not parse Anthropic API response: " + ex.GetBaseException().Message + "\n\nResponse:\n" + responseBody;
                return false;
            }

            // A missing or non-array content field becomes null here. The reader methods treat
            // null as empty, so such a response ends in the error branches with content types
            // "none".
            JArray content = response["content"] as JArray;
            var thinkingBlocks = AnthropicContentReader.ReadThinkingBlocks(content);
            if (thinkingBlocks.Any())
            {
                thinkingText = string.Join("\n\n", thinkingBlocks);
            }

            var textBlocks = AnthropicContentReader.ReadTextBlocks(content);
            if (textBlocks.Any())
            {
                text = string.Join("\n", textBlocks);
                return true;
            }

            // Without text, stop_reason picks the message: max_tokens and refusal get specific
            // explanations, and anything else gets the generic one. Each message appends the block
            // types, any thinking summary and the raw body.
            string stopReason = response["stop_reason"]?.ToString() ?? "unknown";
            string contentTypes = AnthropicContentReader.ReadContentTypes(content);
            string thinkingSummary = string.IsNullOrWhiteSpace(thinkingText) ? "" : "\n\nThinking summary:\n" + thinkingText;

            if (stopReason == "max_tokens")
            {
                errorMessage = "Anthropic used the full token budget before returning room JSON. Try the command again." +
                               "\n\nContent block types: " + contentTypes +
                               thinkingSummary +
                               "\n\nResponse:\n" + responseBody;
                return false;
            }

            if (stopReason == "refusal")
            {
                errorMessage = "Anthropic refused to generate room JSON." +
                               "\n\nContent block types: " + contentTypes +
                               thinkingSummary +
                               "\n\nResponse:\n" + responseBody;
                return false;
            }

            errorMessage = "Anthropic returned a successful response, but it did not contain a text block." +
                           "\n\nStop reason: " + stopReason +
                           "\nContent block types: " + contentTypes +
                           thinkingSummary +
                           "\n\nResponse:\n" + responseBody;
            return false;
        }
    }
}
