/*
 * Extracts strings from the content array of an Anthropic Messages API response. Text blocks match
 * on the exact type text, and thinking blocks match any type containing thinking or reasoning.
 * Each matched block contributes the first non-blank value from a list of property names, rendered
 * as indented JSON when that value is a container. A null array gives empty results, and
 * ReadContentTypes summarizes the block types for error messages.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PluginUtils.GenerateByPrompt
{
    internal static class AnthropicContentReader
    {
        public static List<string> ReadTextBlocks(JArray content)
        {
            return ReadBlocks(content, block => IsType(block, "text"), "text");
        }

        public static List<string> ReadThinkingBlocks(JArray content)
        {
            // Property order sets priority: a block with both thinking and summary yields only
            // thinking. Types such as redacted_thinking also match.
            return ReadBlocks(content, block => IsThinkingBlock(block), "thinking", "reasoning", "summary", "text");
        }

        public static int CountThinkingBlocks(JArray content)
        {
            if (content == null)
                return 0;

            // Uses the same type test as ReadThinkingBlocks, but counts blocks even when they
            // carry no readable text.
            return content.OfType<JObject>().Count(IsThinkingBlock);
        }

        public static string ReadContentTypes(JArray content)
        {
            if (content == null || !content.Any())
                return "none";

            // Example: block types thinking, text, thinking give "thinking, text". Blocks with a
            // blank or missing type are left out.
            var types = content
                .Select(block => block["type"]?.ToString())
                .Where(type => !string.IsNullOrWhiteSpace(type))
                .Distinct()
                .ToList();

            if (!types.Any())
                return "unknown";

            return string.Join(", ", types);
        }

        private static List<string> ReadBlocks(JArray content, System.Func<JObject, bool> includeBlock,
            params string[] propertyNames)
        {
            if (content == null)
                return new List<string>();

            // Items that are not JSON objects are skipped, and blocks whose chosen value is blank
            // are dropped, so the list holds only non-blank strings.
            return content.OfType<JObject>()
                .Where(includeBlock)
                .Select(block => ReadFirstBlockValue(block, propertyNames))
                .Where(blockText => !string.IsNullOrWhiteSpace(blockText))
                .ToList();
        }

        private static bool IsThinkingBlock(JObject block)
        {
            string type = block["type"]?.ToString() ?? "";
            return type.IndexOf("thinking", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                   type.IndexOf("reasoning", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsType(JObject block, string expectedType)
        {
            string type = block["type"]?.ToString() ?? "";
            return type.Equals(expectedType, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks propertyNames in order. Blank strings and JSON nulls move on to the next name, as
        /// do values without children such as numbers or empty containers. An object or array with
        /// children is returned as indented JSON. Returns an empty string when no property
        /// qualifies.
        /// </summary>
        private static string ReadFirstBlockValue(JObject block, params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                JToken value = block[propertyName];
                if (value == null || value.Type == JTokenType.Null)
                    continue;

                if (value.Type == JTokenType.String)
                {
                    string text = value.ToString();
                    if (!string.IsNullOrWhiteSpace(text))
                        return text;
                    continue;
                }

                if (value.HasValues)
                    return value.ToString(Formatting.Indented);
            }

            return "";
        }
    }
}
