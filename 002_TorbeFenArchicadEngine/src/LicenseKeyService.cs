/*
 * Stores and checks an Archicad license key against an HTTPS endpoint that is read from a
 * configuration file beside the application. The constructor fixes the credential file location
 * and accepts the endpoint only if it passes strict URI checks. ActivateAsync checks the key's
 * format, has ValidateAsync confirm it, and saves it only when it is valid. CheckAsync reads the
 * saved key back and validates it again. Read errors and bad input come back as key-mode failure
 * statuses rather than exceptions.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace TorbeFen.Archicad.Engine;

public sealed partial class LicenseKeyService
{
    /// <summary>
    /// One shared client, used when the caller supplies none. A redirect response is returned as-is
    /// instead of being followed, and a request is abandoned after 12 seconds.
    /// </summary>
    private static readonly HttpClient Client = new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(12) };

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string credentialPath;

    private readonly HttpClient client;

    private readonly Uri? endpoint;

    public LicenseKeyService(string baseDirectory, string? dataDirectory = null, HttpClient? client = null)
    {
        this.client = client ?? Client;
        // The default location is a per-user folder under LocalApplicationData; a supplied
        // dataDirectory replaces that folder but keeps the file name.
        credentialPath = Path.Combine(dataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TELDATIX", "TorbeFenArchicad"), "license-key.json");
        var configurationPath = Path.Combine(baseDirectory, "license-service.json");
        var configuredEndpoint = File.Exists(configurationPath) ? JsonSerializer.Deserialize<LicenseServiceConfiguration>(File.ReadAllText(configurationPath), JsonOptions)?.Endpoint : null;
        // The endpoint must be absolute https with no user info, query or fragment. Otherwise it
        // stays null and Configured reports false.
        if (Uri.TryCreate(configuredEndpoint, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps && string.IsNullOrEmpty(uri.UserInfo) && string.IsNullOrEmpty(uri.Query) && string.IsNullOrEmpty(uri.Fragment))
        {
            endpoint = uri;
        }
    }

    public bool Configured
    {
        get { return endpoint is not null; }
    }

    public bool HasCredential
    {
        // Only checks that the file exists; its contents are not read here.
        get { return File.Exists(credentialPath); }
    }

    public async Task<LicenseStatusDto> CheckAsync()
    {
        try
        {
            // LicenseService blocks on this task, so ConfigureAwait(false) keeps continuations off
            // any captured context.
            var credential = JsonSerializer.Deserialize<LicenseKeyCredential>(await File.ReadAllTextAsync(credentialPath).ConfigureAwait(false), JsonOptions);
            // A null credential or missing key is validated as an empty string rather than failing
            // here.
            return await ValidateAsync(credential?.Key ?? string.Empty).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // A missing file (FileNotFoundException is an IOException), a permission error or
            // malformed JSON is reported as a status; other exceptions propagate.
            return Failure("The saved Archicad license key could not be read. Enter the key again.");
        }
    }

    public async Task<LicenseStatusDto> ActivateAsync(string key)
    {
        key = key.Trim();
        // The format check runs before any network call: the prefix followed by exactly 43
        // letters, digits, '_' or '-'.
        if (!Regex.IsMatch(key, "^PFAC_[A-Za-z0-9_-]{43}$", RegexOptions.CultureInvariant))
        {
            return Failure("Paste the complete Archicad license key from your purchase email.");
        }
        // Only a key that validates is persisted; an invalid status is returned without touching
        // disk.
        var status = await ValidateAsync(key).ConfigureAwait(false);
        if (!status.Valid)
        {
            return status;
        }
        var directory = Path.GetDirectoryName(credentialPath)!;
        Directory.CreateDirectory(directory);
        if (!OperatingSystem.IsWindows())
        {
            // Restricts the credential directory to its owner (0700).
            File.SetUnixFileMode(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
        // The temporary file sits in the same directory, so the Move below replaces the credential
        // in one step and readers never see a half-written file.
        var temporary = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(new LicenseKeyCredential { Key = key }, JsonOptions)).ConfigureAwait(false);
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            File.Move(temporary, credentialPath, true);
        }
        finally
        {
            // After a successful move the temp file is gone. It is deleted only when the write or
            // move threw.
            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }
        }
        return status;
    }

    private LicenseStatusDto Failure(string feedback)
    {
        // Valid keeps its default false, and Mode is marked as key-based.
        return new LicenseStatusDto { Mode = "key", KeyActivationAvailable = Configured, Exists = HasCredential, Feedback = feedback };
    }
}
