/*
 * Maps a LicenseState value to the display text used for it.
 */
namespace Landetor.SPF.LicenseManager
{
    internal static class Conversions
    {
        /// <summary>
        /// Any value not listed, including an integer cast to LicenseState that names no member,
        /// falls to the default and yields "Error". Note that TrialLicense is shown as "Trial
        /// Active".
        /// </summary>
        internal static string ConvertLicenseStateToText(LicenseState licenseState)
        {
            switch (licenseState)
            {
                case LicenseState.CreditsConsumed:
                    return "Credits Consumed";
                case LicenseState.SubscriptionActive:
                    return "Subscription Active";
                case LicenseState.TrialExpired:
                    return "Trial Expired";
                case LicenseState.TrialLicense:
                    return "Trial Active";
                case LicenseState.Violated:
                    return "Violated";
                default:
                    return "Error";
            }
        }
    }
}
