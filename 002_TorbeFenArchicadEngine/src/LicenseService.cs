/*
 * Decides license status for the engine by choosing between a saved license key and the older
 * PluginUtils license file. Check prefers the key service whenever a key credential exists.
 * Otherwise it copies a license from the older storage folder, runs the PluginUtils check,
 * tightens file permissions, and maps the result to a LicenseStatusDto. Paid legacy licenses are
 * rejected when key activation is configured. Activate either forwards a key to LicenseKeyService
 * or writes a trial license from name and email, then re-runs Check.
 */
using PluginUtils;

namespace TorbeFen.Archicad.Engine;

public sealed class LicenseService
{
    private const string AppName = "TorbeFen";

    private const string StorageName = "TorbeFenArchicad";

    /// <summary>
    /// Reads license-service.json from the application's base directory once, when this service is
    /// created.
    /// </summary>
    private readonly LicenseKeyService keyService = new(AppContext.BaseDirectory);

    public LicenseStatusDto Check(int cacheDays = 0)
    {
        if (keyService.HasCredential)
        {
            // Once a key is saved, the legacy license is never consulted. The async check is
            // blocked on synchronously.
            return keyService.CheckAsync().GetAwaiter().GetResult();
        }
        // Must run before CheckLicense so that a license under the older AppName folder is found
        // in the StorageName folder.
        ImportExistingLicense();
        var result = new Check(StorageName).CheckLicense(cacheDays);
        HardenFilePermissions(Utilities.GetLicensePath(StorageName));
        var email = LoadEmail();
        var status = ToDto(result, email);
        status.KeyActivationAvailable = keyService.Configured;
        // Type above zero maps to Pro or Enterprise in ToDto. When keys are available, such a
        // legacy license counts as invalid until a key is pasted.
        if (keyService.Configured && status.Valid && status.Type > 0)
        {
            status.Valid = false;
            status.Feedback = "This email has an existing TorbeFen subscription. Paste your Archicad purchase key to activate it. Contact TorbeFen if you need a key for an existing purchase.";
        }
        if (!status.Exists)
        {
            // With no license file, any earlier feedback is replaced by a prompt that depends on
            // whether key activation is possible.
            status.Feedback = keyService.Configured ? "Paste the key from your purchase email, or start a trial below." : "Start a trial or restore an existing TorbeFen license below.";
        }
        return status;
    }

    public LicenseStatusDto Activate(LicenseActivationDto activation)
    {
        if (!string.IsNullOrWhiteSpace(activation.Key))
        {
            return keyService.ActivateAsync(activation.Key).GetAwaiter().GetResult();
        }
        var fullName = activation.FullName?.Trim() ?? string.Empty;
        // Email is lowercased before validation and storage, so later comparisons see one form.
        var email = activation.Email?.Trim().ToLowerInvariant() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(fullName) || !IsValidEmail(email))
        {
            return new LicenseStatusDto { Feedback = "Enter your full name and a valid email address." };
        }
        Utilities.EnsureAppDataFolderExistence(StorageName);
        var installationPath = Path.Combine(Utilities.GetAppDataDirectoryApp(StorageName), "installation-id.txt");
        // The installation id is generated once and reused by every later activation on this
        // machine.
        if (!File.Exists(installationPath))
        {
            File.WriteAllText(installationPath, Guid.NewGuid().ToString("N"));
        }
        var licensePath = Utilities.GetLicensePath(StorageName);
        var existing = PluginUtils.Check.ReadLicense(licensePath);
        // Re-registering with the same email keeps the stored sign-up date. A new or different
        // email starts from the current local time.
        var signUpDate = existing is not null && string.Equals(existing.Email, email, StringComparison.OrdinalIgnoreCase) ? existing.SignUpDate : DateTime.Now;
        var input = new SharedLicensing.Input(email, File.ReadAllText(installationPath).Trim(), signUpDate, DateTime.Now, fullName, false, false, AppName);
        PluginUtils.Check.SaveLicense(licensePath, input);
        HardenFilePermissions(licensePath);
        // Re-reads status with cacheDays 0 so the caller sees the license just written.
        return Check();
    }

    private static LicenseStatusDto ToDto(CheckResult result, string email)
    {
        return new LicenseStatusDto
        {
            Valid = result.Ok,
            Exists = result.LicenseExists,
            Type = result.LicenseType,
            Plan = result.LicenseType switch { 1 => "Pro", 2 => "Enterprise", _ => "Trial" },
            TrialDaysLeft = result.TrialDaysLeft,
            Feedback = result.FeedBack,
            Email = email
        };
    }

    private static bool IsValidEmail(string email)
    {
        try
        {
            return new System.Net.Mail.MailAddress(email).Address == email;
        }
        catch
        {
            return false;
        }
    }

    private static string LoadEmail()
    {
        try
        {
            var path = Utilities.GetLicensePath(StorageName);
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            var input = Utils.IO.SafeDeserialize<SharedLicensing.Input>(Utils.Encryption.Decrypt(Utils.IO.ReadFile(path)), false, out var ok);
            // Any decryption, parse or IO failure yields an empty email instead of an exception.
            return ok ? input?.Email ?? string.Empty : string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static void ImportExistingLicense()
    {
        Utilities.EnsureAppDataFolderExistence(StorageName);
        var targetPath = Utilities.GetLicensePath(StorageName);
        var legacyPath = Utilities.GetLicensePath(AppName);
        // Copies only when the new location is empty, so an existing license there is never
        // overwritten.
        if (!File.Exists(targetPath) && File.Exists(legacyPath))
        {
            File.Copy(legacyPath, targetPath, false);
        }
    }

    private static void HardenFilePermissions(string path)
    {
        if (OperatingSystem.IsWindows() || !File.Exists(path))
        {
            return;
        }
        try
        {
            // Owner read/write only (0600). Failures are ignored so that a status check never
            // fails on permissions.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch
        {
        }
    }
}

/// <summary>
/// Shape of license-service.json. An absent or non-https Endpoint leaves key activation
/// unconfigured.
/// </summary>
public sealed class LicenseServiceConfiguration
{
    public string Endpoint { get; set; } = string.Empty;
}
