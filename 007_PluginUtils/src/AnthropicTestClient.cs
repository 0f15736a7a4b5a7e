/*
 * Exposes the floor plan and prompt calls of PluginUtils.GenerateByPrompt.AnthropicTestClient
 * under the PluginUtils namespace. Every argument and out value is forwarded unchanged.
 */
namespace PluginUtils
{
    public static class AnthropicTestClient
    {
        /// <summary>
        /// Goes through CallModel, so it uses the same model constant, system prompt and rooms
        /// output schema as the floor plan calls.
        /// </summary>
        public static string CallCheapModel(string prompt)
        {
            return GenerateByPrompt.AnthropicTestClient.CallModel(prompt);
        }

        public static string GenerateFloorPlan(string geometryText, string userPrompt)
        {
            return GenerateByPrompt.AnthropicTestClient.GenerateFloorPlan(geometryText, userPrompt);
        }

        public static bool TryGenerateFloorPlan(string geometryText, string userPrompt, out string text, out string errorMessage)
        {
            return GenerateByPrompt.AnthropicTestClient.TryGenerateFloorPlan(geometryText, userPrompt, out text, out errorMessage);
        }

        public static bool TryGenerateFloorPlan(string geometryText, string userPrompt, out string text,
            out string thinkingText, out string errorMessage)
        {
            return GenerateByPrompt.AnthropicTestClient.TryGenerateFloorPlan(geometryText, userPrompt, out text, out thinkingText, out errorMessage);
        }
    }
}
