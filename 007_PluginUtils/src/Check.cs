/*
 * Decides whether the app's license is usable, and caches the last server verdict in an encrypted
 * file under the app's data folder. CheckLicense reads and decrypts that file. While the stored
 * verdict is recent and positive, it returns that verdict without a network call. Otherwise it
 * posts the stored record to the licensing server, maps the reply to a CheckResult and writes the
 * updated record back. FingerPrint builds a machine description string from environment values for
 * FingerPrintCreator.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PluginUtils.ErrorLogging;
using Newtonsoft.Json;
using SharedLicensing;
using Utils;

namespace PluginUtils
{
    /// <summary>
    /// Each instance holds the license file path for one app and its own HttpClient with a ten
    /// second timeout. CheckLicense is the entry point.
    /// </summary>
    public class Check
    {
        private readonly string licensePath;
        private readonly string appName;
        const string uri = "https://licensing-api.example/first_deployment_stage/myresource/";
        private readonly HttpClient client;
        /// <summary>
        /// Length of the trial, counted from Input.SignUpDate; see TrialDaysLeft.
        /// </summary>
        private const int trialDays = 30;

        public Check(string appName)
        {
            this.appName = appName;
            this.licensePath = Utilities.GetLicensePath(appName);
            client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(10);
        }
        
        public CheckResult CheckLicense(int daysToNotCheck = 5)
        {
            var input = ReadExistingLicense(out bool successfull, out bool justSignedUp, out bool licenseExists);
           
            // A missing file and an unreadable file both end here. LicenseExists in the result
            // tells them apart, and -1 marks the trial days as unknown.
            if (!successfull)
            {
                return new CheckResult(false, "Could not read existing license", licenseExists, 0, -1);
            }

            // Whole days since the last server check: Common.DayInt of today minus Common.DayInt
            // of the stored check time.
            var daysAfterStart = Common.DayInt() - Common.DayInt(input.LastCheckTime);

            // Example: with daysToNotCheck 5, a last check 3 days ago and LastTimeOk true, the
            // stored values are returned with no request. At 5 or more days, or after a failed
            // last check, the server is asked.
            if (daysAfterStart < daysToNotCheck && !justSignedUp && input.LastTimeOk)
            {
                var daysLeft = TrialDaysLeft(input);
                // Pro records report type 1, the same code AskServer gives Admin replies.
                int licenseTypeInt = input.Pro ? 1: input.LicenseType;
                return new CheckResult(true, "", true, licenseTypeInt, daysLeft);
            }
            
            var answer = AskServer(input);
            
            // The record is saved even when the check failed, so a stored LastTimeOk of false
            // forces a server call next time whatever the date.
            input.LastTimeOk = answer.Ok;
            input.LastCheckTime = DateTime.Now;
            input.LicenseType = answer.LicenseType;
            SaveLicense(licensePath, input);
            return answer;
        }

        private CheckResult AskServer(Input input)
        {
            // The full stored record is the request body.
            string json = IO.Serialize(input, true);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // PostAsync runs on the thread pool and Wait blocks the caller. Timeouts, connection
            // failures and cancellation arrive wrapped in an AggregateException, and the catch
            // below handles all of them.
            var t = Task.Run(() => client.PostAsync(uri, content));
            try
            {
                t.Wait();
            }
            catch (Exception e)
            {
                Logger.LogError(e, appName, 0);
                return new CheckResult(false, "Couldn't validate license, please try again.", true, 0, -1);
            }
            
            // A reply with an error status code does not throw; its body still goes through
            // SafeDeserialize, and a body that does not parse becomes ErrorCode921.
            QueryResult result = IO.SafeDeserialize<QueryResult>(t.Result.Content.ReadAsStringAsync().Result, true, out bool success);

            if (!success)
                result = QueryResult.ErrorCode921;
            
            int licenseType = LicenseTypeByQueryResult(result);
            // Only these four replies count as a valid license; every other value gives Ok false.
            bool ok = result == QueryResult.Admin || result == QueryResult.TrialValid || result == QueryResult.TrialSuccessfullyActivated ||
                      result == QueryResult.NorNecessary;

            string feedBack = FeedbackString(result, input.AppName);

            int daysLeft = TrialDaysLeft(input);

            // An unparsed reply discards the computed feedback and returns the generic retry
            // message with type 0 and days -1.
            if (!success)
                return new CheckResult(false, "Couldn't validate license, please try again.", true, 0, -1);
            
            return new CheckResult(ok, feedBack, true, licenseType, daysLeft);
        }

        /// <summary>
        /// Type codes stored in the record and returned to callers: 1 for Admin, 2 for TrialValid,
        /// 0 for everything else.
        /// </summary>
        private static int LicenseTypeByQueryResult(QueryResult queryResult)
        {
            switch (queryResult)
            {
                case QueryResult.Admin: return 1;
                case QueryResult.TrialValid: return 2;
                default: return 0;
            }
        }

        /// <summary>
        /// Example: signed up on day D and checked on day D+12 gives D-(D+12)+30 = 18. On day D+40
        /// the result is -10, which is clamped to 0.
        /// </summary>
        private static int TrialDaysLeft(Input input)
        {
            int today = Common.DayInt();
            int result = Common.DayInt(input.SignUpDate) - today + trialDays;
            return Math.Max(result, 0);
        }

        /// <summary>
        /// Builds the user-facing text for each reply. Pro and any value without its own case give
        /// an empty string.
        /// </summary>
        private string FeedbackString(QueryResult result, string appName)
        {
            switch (result)
            {
                case QueryResult.TrialSignUpFailed:
                    return appName + " Trial sign up failed. Please sign up with a valid email address";
                case QueryResult.ErrorWebError:
                    return $"{appName} could not make a connection to the internet. Please make sure you are connected to the internet.";
                case QueryResult.Pro:
                    return "";
                case QueryResult.Free:
                    if (appName == "Chonk")
                        return "The Chonk license is not valid anymore. Please upgrade to Pro on www.roomsuite.example/chonk";
                    else
                        return "The " + appName + " license is not valid anymore. Please upgrade to Pro on www.roomsuite.example";
                case QueryResult.TrialSuccessfullyActivated:
                    return appName + " Trial successfully activated.";
                case QueryResult.TrialNotSuccessfullyActivated:
                    return appName + " Trial not activated yet. Please try again.";
                case QueryResult.ErrorCode921:
                    return appName + " Error code 921. Please make sure you are connected to the internet.";
                case QueryResult.ErrorCode932:
                    return appName + " Error code 932. Please make sure you are connected to the internet.";
                case QueryResult.ErrorCode942:
                    return appName + " Error code 942. Please try to sign up again.";
                default:
                    return "";
            }
        }

        /// <summary>
        /// When the file is missing, returns null with successful and licenseExists both false.
        /// Otherwise the record and the success flag come from ReadLicense.
        /// </summary>
        private Input ReadExistingLicense(out bool successful, out bool justSignedUp, out bool licenseExists)
        {
            Input input = null;
            justSignedUp = false;
            licenseExists = true;


            if (!File.Exists(licensePath))
            {
                licenseExists = false;
                successful = false;
                return input;
            }

            return ReadLicense(licensePath, out successful);
        }

        /// <summary>
        /// The licence saved at licensePath, or null when the file is missing or does not parse.
        /// </summary>
        public static Input ReadLicense(string licensePath)
        {
            return File.Exists(licensePath) ? ReadLicense(licensePath, out _) : null;
        }

        /// <summary>
        /// Reverse of SaveLicense: reads the file text, decrypts it, then deserializes it.
        /// successful reports whether the JSON parsed.
        /// </summary>
        private static Input ReadLicense(string licensePath, out bool successful)
        {
            string licenseText = IO.ReadFile(licensePath);
            var json = Encryption.Decrypt(licenseText);
            return IO.SafeDeserialize<Input>(json, false, out successful);
        }

        /// <summary>
        /// Serializes the record to JSON, encrypts it and writes it to licensePath, in the form
        /// ReadLicense expects.
        /// </summary>
        public static void SaveLicense(string licensePath, Input input)
        {
            var json = JsonConvert.SerializeObject(input);
            string licenseText = Encryption.Encrypt(json);

            IO.WriteFile(licensePath, licenseText);
        }
    }

    /// <summary>
    /// Outcome of a license check. LicenseType uses the codes from LicenseTypeByQueryResult, and
    /// TrialDaysLeft is -1 on the failure paths in Check.
    /// </summary>
    public class CheckResult
    {
        public bool Ok { get; set; }
        public string FeedBack { get; set; }
        public bool LicenseExists { get; set; }
        public int LicenseType { get; set; }
        public int TrialDaysLeft { get; set; }

        public CheckResult(bool ok, string feedBack, bool licenseExists, int licenseType, int trialDaysLeft)
        {
            Ok = ok;
            FeedBack = feedBack;
            LicenseExists = licenseExists;
            LicenseType = licenseType;
            TrialDaysLeft = trialDaysLeft;
        }
    }

    /// <summary>
    /// Builds a per-machine identifier from environment values. FingerPrintCreator treats a result
    /// no longer than amountBaseCharacters as carrying no machine detail.
    /// </summary>
    internal static class FingerPrint
    {
        internal const ushort amountBaseCharacters = 4;
        
        internal static string Value()
        {
            return FingerPrintPortable();
        }

        private static string FingerPrintPortable()
        {
            string machineName = System.Environment.MachineName ?? string.Empty;
            string userDomainName = System.Environment.UserDomainName ?? string.Empty;
            string osVersion = System.Environment.OSVersion.VersionString ?? string.Empty;
            // With all three values empty, the string is x___: exactly four characters, which
            // matches amountBaseCharacters.
            string fingerPrint = $"x_{machineName}_{userDomainName}_{osVersion}";
            fingerPrint = Common.RemoveSafely(fingerPrint, 256);
            return fingerPrint;
        }

    }
}
