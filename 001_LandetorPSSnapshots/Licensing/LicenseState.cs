/*
 * Licensing states with fixed numeric values: trial, fully licensed and expired trial.
 */
namespace Landetor.PS.Snapshots.Licensing
{
    internal enum LicenseState
    {
        TrialLicense = 0,
        FullyLicensed = 1,
        TrialExpired = 2
    }
}
