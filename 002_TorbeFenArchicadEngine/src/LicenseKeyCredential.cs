/*
 * Wraps a license key in a single settable Key property that defaults to an empty string.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using SharedLicensing;

namespace TorbeFen.Archicad.Engine;

public sealed class LicenseKeyCredential
{
    public string Key { get; set; } = string.Empty;
}
