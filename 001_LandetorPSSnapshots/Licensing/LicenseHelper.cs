using System;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Landetor.PS.Snapshots.Licensing
{
    /// <summary>
    /// The product's licence, farm-wide: a trial from the first activation of its feature, or a licence from the vendor.
    /// </summary>
    internal class LicenseHelper
    {
        internal const int TRIAL_DAYS = 30;
        internal const string PROPERTY_INSTALLDATEUTC = "Landetor.PS.Snapshots_InstallDateUTC";
        private const string PROPERTY_TRIALEXTENSIONDAYS = "Landetor.PS.Snapshots_TrialExtensionDays";
        private const string PROPERTY_LICENSE = "Landetor.PS.Snapshots_License";
        private const string PRODUCT_NAME = "Landetor.PS.Snapshots";

        // The vendor's licence key: licences are encrypted with it, and only a licence that decrypts with it is accepted.
        private const string LICENSE_KEY = "YOUR_LICENSE_KEY";
        private const string LICENSE_IV = "YOUR_LICENSE_IV";

        /// <summary>
        /// Starts the trial on the farm, once: on the first activation of the product's feature.
        /// </summary>
        internal static void StartTrial()
        {
            // Only the first activation records the date, so a later activation never restarts the
            // trial.
            if (!SPFarm.Local.Properties.ContainsKey(PROPERTY_INSTALLDATEUTC))
            {
                // Round-trip format keeps the UTC kind when TrialDaysRemaining parses it back.
                SPFarm.Local.Properties[PROPERTY_INSTALLDATEUTC] = DateTime.UtcNow.ToString("o");
                SPFarm.Local.Update();
            }
        }

        public LicenseState GetLicenseState(SPSite site)
        {
            // A stored licence is decrypted and checked again on every call.
            if (SPFarm.Local.Properties.ContainsKey(PROPERTY_LICENSE))
            {
                try
                {
                    ReadLicense(Convert.ToString(SPFarm.Local.Properties[PROPERTY_LICENSE]));
                    return LicenseState.FullyLicensed;
                }
                catch (Exception)
                {
                    // Not a licence made with the vendor's key for this product and farm: the trial rules apply
                }
            }
            return TrialDaysRemaining(site) > 0 ? LicenseState.TrialLicense : LicenseState.TrialExpired;
        }

        public int TrialDaysRemaining(SPSite site)
        {
            // Without an install date the trial counts as over.
            if (!SPFarm.Local.Properties.ContainsKey(PROPERTY_INSTALLDATEUTC))
            {
                return 0;
            }
            // A missing extension reads as 0. Example: installed 40 days 2 hours ago with a 15-day
            // extension gives 45 − 40.08 = 4.92, which rounds up to 5; any time past the end gives
            // 0.
            DateTime trialEndDateUTC = DateTime.Parse((string)SPFarm.Local.Properties[PROPERTY_INSTALLDATEUTC], null, System.Globalization.DateTimeStyles.RoundtripKind)
                .AddDays(TRIAL_DAYS + Convert.ToInt32(SPFarm.Local.Properties[PROPERTY_TRIALEXTENSIONDAYS]));
            return Math.Max(0, (int)Math.Ceiling(trialEndDateUTC.Subtract(DateTime.UtcNow).TotalDays));
        }

        public string GenerateLicenseRequest(SPSite site)
        {
            // The farm ID is sent because ReadLicense accepts only a licence naming this farm.
            XElement request = new XElement("LicenseRequest",
                new XAttribute("Product", PRODUCT_NAME),
                new XAttribute("FarmID", SPFarm.Local.Id),
                new XAttribute("InstallDateUTC", Convert.ToString(SPFarm.Local.Properties[PROPERTY_INSTALLDATEUTC])),
                new XAttribute("LicenseState", GetLicenseState(site)),
                new XAttribute("RequestDateUTC", DateTime.UtcNow.ToString("o")));
            return Crypto.EncryptStringNotSecure(request.ToString());
        }

        /// <summary>
        /// Installs a licence from the vendor: true when it is a full licence, false when it extended the trial; throws when it is not valid.
        /// </summary>
        public bool SaveLicenseOrExtend(SPSite site, string license)
        {
            XElement xmlLicense = ReadLicense(license);
            // The explicit cast throws when a licence has no TrialExtensionDays attribute.
            int trialExtensionDays = (int)xmlLicense.Attribute("TrialExtensionDays");
            if (trialExtensionDays > 0)
            {
                // A new extension replaces the old one, and it counts from the install date.
                SPFarm.Local.Properties[PROPERTY_TRIALEXTENSIONDAYS] = trialExtensionDays;
            }
            else
            {
                SPFarm.Local.Properties[PROPERTY_LICENSE] = license;
            }
            SPFarm.Local.Update();
            return trialExtensionDays <= 0;
        }

        private static XElement ReadLicense(string license)
        {
            XElement xmlLicense = XElement.Parse(Crypto.DecryptString(license, LICENSE_KEY, LICENSE_IV));
            // A licence must name this product and this farm's ID; a missing FarmID makes the cast
            // throw.
            if ((string)xmlLicense.Attribute("Product") != PRODUCT_NAME || (Guid)xmlLicense.Attribute("FarmID") != SPFarm.Local.Id)
            {
                throw new ApplicationException(ResourceHelper.GetLocalizedString(ResourceElement.License_WrongLicense));
            }
            return xmlLicense;
        }
    }
}
