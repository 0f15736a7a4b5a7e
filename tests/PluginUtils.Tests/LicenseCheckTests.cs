using System;
using System.IO;
using PluginUtils;
using SharedLicensing;
using Xunit;

namespace PluginUtils.Tests;

/// <summary>
/// The licence file lives under the user's AppData folder, which on Linux is XDG_CONFIG_HOME;
/// pointing that at a temp folder keeps these tests off the real licence.
/// </summary>
public class LicenseCheckTests
{
    private static readonly string appData = Directory.CreateTempSubdirectory("pluginutils-tests").FullName;

    public LicenseCheckTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
    }

    [Fact]
    public void NoLicenseFileIsRefusedWithoutAskingTheServer()
    {
        string appName = "NoLicenseApp";
        Assert.StartsWith(appData, Utilities.GetLicensePath(appName));

        var result = new Check(appName).CheckLicense();

        Assert.False(result.Ok);
        Assert.False(result.LicenseExists);
        Assert.Equal("Could not read existing license", result.FeedBack);
        Assert.Equal(-1, result.TrialDaysLeft);
        Assert.Null(Check.ReadLicense(Utilities.GetLicensePath(appName)));
    }

    [Fact]
    public void UnreachableServerIsRefusedAndStoredAsNotOk()
    {
        // A freshly signed-up licence, as the activate step writes it, must still be confirmed by
        // the server; the licensing host cannot be reached from here.
        string appName = "UnreachableServerApp";
        Utilities.EnsureAppDataFolderExistence(appName);
        string path = Utilities.GetLicensePath(appName);
        var signUp = DateTime.Now.AddDays(-3);
        Check.SaveLicense(path, new Input("ada@example.com", "machine", signUp, signUp, "Ada", false, false, appName));

        var result = new Check(appName).CheckLicense();

        Assert.False(result.Ok);
        Assert.True(result.LicenseExists);
        Assert.Equal("Couldn't validate license, please try again.", result.FeedBack);
        var saved = Check.ReadLicense(path);
        Assert.False(saved.LastTimeOk);
        Assert.Equal(signUp, saved.SignUpDate);
    }
}
