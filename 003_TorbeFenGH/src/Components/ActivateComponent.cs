/*
 * Activates the TorbeFen license from the name, company and email typed into the component. It
 * first checks for an existing license and stops if that check passes. Otherwise it validates the
 * email through `DataEntry`, builds a fingerprint from the email, saves a new license `Input`, and
 * checks again, reporting that check's feedback as an error if it fails. It then writes the email
 * and license type into the custom settings file. The component has no outputs, so its result
 * shows only as runtime messages and saved files; exceptions go to the error log.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using PluginUtils;
using SharedLicensing;
using PluginUtils.ErrorLogging;
using Dorvomex.Settings;

namespace TorbeFenGH.Components
{
    public class ActivateComponent : GH_Component
    {
        /// <summary>
        /// Registers under the "TorbeFen" category and the "License" subcategory.
        /// </summary>
        public ActivateComponent() : base("Activate", "Activate License", "Activate TorbeFen License", "TorbeFen", "License")
        {
        }

        /// <summary>
        /// Grasshopper identifies saved component instances by this GUID, so changing it breaks
        /// existing definitions that use the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("979BBFC7-AA22-49F1-A68D-0DB1F1BB3AD9");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Full Name", "Full Name", "Full Name", GH_ParamAccess.item);
            pManager.AddTextParameter("Company", "Company", "Company", GH_ParamAccess.item);
            pManager.AddTextParameter("Email address", "Email address", "Email address", GH_ParamAccess.item);
        }
        /// <summary>
        /// No outputs are registered; success is visible only as the absence of an error message.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string fullName = null;
            DA.GetData(0, ref fullName);
            string company = null;
            DA.GetData(1, ref company);
            string email_address = null;
            DA.GetData(2, ref email_address);
            try
            {
            // The app-data folder is ensured before any `Check` is built or a license is saved
            // into it.
            Utilities.EnsureAppDataFolderExistence("TorbeFen");
            var check = new Check("TorbeFen");
            var _checkResult = check.CheckLicense(5);
            // When the current license already passes, nothing is overwritten and the three inputs
            // are ignored.
            if (_checkResult.Ok)
            {
                return;
            }
            // Strips trailing spaces, carriage returns and line feeds, so the trimmed email is
            // what gets validated, fingerprinted and stored in settings.
            email_address = email_address.TrimEnd(' ', '\r', '\n');
                var dataEntry = new DataEntry
                {
                    FullName = fullName,
                    Company = company,
                    Email = email_address
                };
                if (!dataEntry.Successful())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,"Email is not in the right format");
                    return;
                }
                string fingerprint = PluginUtils.Licensing.FingerPrintCreator.Create(dataEntry.Email);
                // Both date arguments receive the same `DateTime.Now` moment of activation; the
                // remaining literal arguments are passed as they stand.
                var input = new Input(dataEntry.Email, fingerprint, DateTime.Now, DateTime.Now, dataEntry.FullName, false, false, "TorbeFen", 0);
                Check.SaveLicense(PluginUtils.Utilities.GetLicensePath("TorbeFen"), input);
                // A fresh `Check` is constructed for the second check, after the license has been
                // saved.
                _checkResult = new Check("TorbeFen").CheckLicense(5);
                if (!_checkResult.Ok)
                {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, _checkResult.FeedBack);
                }
                // This block runs whether or not the second check passed, so the license type from
                // a failed check is saved as well.
                string customSettingsPath = PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen");
                CustomSettingsPresenter.CustomSettings.EmailAddress = email_address;
                CustomSettingsPresenter.CustomSettings.LicenseType = _checkResult.LicenseType;
                CustomSettingsPresenter.Save(customSettingsPath);
            }
            catch (Exception e)
            {
                // Exceptions are logged with the plugin version and are not raised as runtime
                // messages on the component.
                Logger.LogError(e, "TorbeFen", PluginInfo.version);
            }


        }
        protected override System.Drawing.Bitmap Icon => PluginUtils.Properties.Resources.activate_ultimate_final;
    }
}
