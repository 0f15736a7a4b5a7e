/*
 * Checks an Archicad license key with a remote license service and turns its reply into a
 * LicenseStatusDto. The key is posted as JSON to endpoint through client, and the reply is read
 * into LicenseKeyAnswer with the same JsonOptions. Every path that does not end in a valid answer
 * returns Failure with a message for the user.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace TorbeFen.Archicad.Engine;

public sealed partial class LicenseKeyService
{
    /// <summary>
    /// Posts the key to the configured endpoint only. No endpoint, no answer, or an answer that
    /// does not say valid gives a refusal in key mode.
    /// </summary>
    private async Task<LicenseStatusDto> ValidateAsync(string key)
    {
        if (endpoint is null)
        {
            return Failure("Archicad license keys cannot be checked because no license service is configured.");
        }
        try
        {
            using var response = await client.PostAsJsonAsync(endpoint, new { key }, JsonOptions).ConfigureAwait(false);
            // A non-success status skips reading the body, which leaves answer null so that the
            // check below refuses it.
            var answer = response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync<LicenseKeyAnswer>(JsonOptions).ConfigureAwait(false)
                : null;
            if (answer is not { Valid: true })
            {
                return Failure(string.IsNullOrWhiteSpace(answer?.Feedback) ? "The license service did not accept this Archicad license key." : answer.Feedback);
            }
            return new LicenseStatusDto
            {
                Valid = true,
                Exists = true,
                Type = answer.Type,
                Plan = answer.Plan ?? "Pro",
                Email = answer.Email ?? string.Empty,
                Feedback = answer.Feedback ?? string.Empty,
                Mode = "key",
                KeyActivationAvailable = true,
                ValidUntil = answer.ValidUntil,
                CancelAtPeriodEnd = answer.CancelAtPeriodEnd
            };
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException)
        {
            // Only transport, timeout and body-parsing errors become this message; any other
            // exception reaches the caller.
            return Failure("The license service could not be reached. Check the connection and try again.");
        }
    }

    private sealed class LicenseKeyAnswer
    {
        /// <summary>
        /// A reply that omits valid leaves this false, so that reply is refused.
        /// </summary>
        public bool Valid { get; set; }
        public int Type { get; set; }
        public string? Plan { get; set; }
        public string? Email { get; set; }
        public string? Feedback { get; set; }
        public DateTimeOffset? ValidUntil { get; set; }
        public bool CancelAtPeriodEnd { get; set; }
    }
}
