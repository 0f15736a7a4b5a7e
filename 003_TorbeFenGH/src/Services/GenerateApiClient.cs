using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Planning.Generate.Output;
using Utils;

namespace TorbeFenGH.Services
{
  /// <summary>
  /// Calls the hosted TorbeFen Generate API.
  /// </summary>
  static class GenerateApiClient
  {
    internal const string Endpoint = "https://generate-api.example/deploystage/myresource/";

    /// <summary>
    /// Requests the usage information for the given e-mail address.
    /// </summary>
    internal static async Task<Output> GetUsageAsync(string email)
    {
      var body = new Dictionary<string, object>
      {
        { "Operation", "GetUsage" },
        { "EmailAddress", email }
      };
      // The operation payload is wrapped in a top-level "body" object.
      string requestJson = global::Utils.IO.Serialize(new Dictionary<string, object> { { "body", body } }, false);

      using (var content = new StringContent(requestJson, Encoding.UTF8, "application/json"))
      using (var response = await HttpClient.PostAsync(Endpoint, content).ConfigureAwait(false))
      {
        // The body is read before the status check so the service's error text can be used as the
        // exception message.
        string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
          throw new InvalidOperationException(string.IsNullOrWhiteSpace(responseText)
            ? "Usage request failed: " + ((int)response.StatusCode).ToString() + " " + response.ReasonPhrase
            : responseText);
        }

        var output = global::Utils.IO.SafeDeserialize<Output>(responseText, true, out bool parsed);
        if (!parsed || output == null)
        {
          throw new InvalidOperationException("Could not parse the TorbeFen usage response.");
        }

        if (!output.ok)
        {
          throw new InvalidOperationException(string.IsNullOrWhiteSpace(output.feedback)
            ? "Could not read TorbeFen usage."
            : output.feedback);
        }

        return output;
      }
    }

    /// <summary>
    /// One shared HttpClient for all requests, so connections are reused
    /// instead of opening a new one per call.
    /// </summary>
    static readonly HttpClient HttpClient = CreateHttpClient();

    /// <summary>
    /// The TLS and timeout setup runs once, when the shared client is first created.
    /// </summary>
    static HttpClient CreateHttpClient()
    {
      // Enable TLS 1.2, which the .NET Framework does not always offer by default;
      // without it the request fails with "Could not create SSL/TLS secure channel".
      // When the process uses the system default, the OS already negotiates TLS 1.2 or later.
      if (System.Net.ServicePointManager.SecurityProtocol != SecurityProtocolType.SystemDefault)
      {
        // OR-ing keeps the protocols already enabled and adds TLS 1.2.
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
      }

      // Requests taking longer than 15 seconds are cancelled and throw instead of returning.
      return new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
    }
  }
}
