/*
 * Lists the license states a product can report, each with a fixed integer value.
 */
namespace Landetor.SPF.LicenseManager
{
    public enum LicenseState : int
    {
        TrialLicense = 0,
        TrialExpired = 2,
        CreditsConsumed = 3,
        SubscriptionActive = 4,
        Violated = 5,
        Error = 99,
    }
}
