/*
 * Shows a modal sign-up window for the named app, optionally owned by a host window, and reports
 * whether sign-up succeeded. On success it writes a license built from the entered email and name,
 * then stores the email in custom settings, both at paths derived from the app name.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using SharedLicensing;
using PluginUtils;
using Dorvomex.Settings;
using SignUpWPF;

namespace RevitRhino
{
    public class LicenseUtils
    {
        private readonly IntPtr windowHandle;
        private readonly string appName;

        public LicenseUtils(IntPtr windowHandle, string appName)
        {
            this.windowHandle = windowHandle;
            this.appName = appName;
        }

        public bool SignUp()
        {
            var dataEntry = new DataEntry();
            var signUp = new MainWindow(dataEntry, appName);
            
            // A zero handle leaves the dialog without an owner window.
            if (windowHandle != IntPtr.Zero)
            {
                var h = new WindowInteropHelper(signUp);
                h.Owner = windowHandle;
            }
            
            // This blocks until the window closes, and the window fills dataEntry, so the check
            // below sees its final state.
            signUp.ShowDialog();

            if (dataEntry.Successful())
            {
                WriteLicense(dataEntry);
                SaveEmailToCustomSettings(dataEntry);
                return true;
            }
            return false;
        }

        private void WriteLicense(DataEntry dataEntry)
        {
            // The fingerprint is derived from the entered email.
            string fingerprint = PluginUtils.Licensing.FingerPrintCreator.Create(dataEntry.Email);
            // Both date arguments take the current time.
            var input = new Input(dataEntry.Email, fingerprint, DateTime.Now, 
                DateTime.Now, dataEntry.FullName, false, false, appName, 0);
            Check.SaveLicense(Utilities.GetLicensePath(appName), input);
        }

        private void SaveEmailToCustomSettings(DataEntry dataEntry)
        {
            // The email is set on the shared settings object before saving, so the save writes the
            // new value.
            CustomSettingsPresenter.CustomSettings.EmailAddress = dataEntry.Email;
            CustomSettingsPresenter.Save(Utilities.GetCustomSettingsPath(appName));
        }
    }
}
