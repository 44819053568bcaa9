/*
 * xUnit tests for the snapshots product's farm feature and trial licensing. Each test builds a
 * fresh farm through Farm.New() and usually activates the farm feature. It then writes values into
 * SPFarm.Local.Properties and checks what LicenseHelper reports for the site.
 */
using System;
using Landetor.PS.Snapshots;
using Landetor.PS.Snapshots.Features.SnapshotsFarm;
using Landetor.PS.Snapshots.Licensing;
using Landetor.PS.Snapshots.TimerJobs;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Landetor.Tests.Snapshots
{
    public class SnapshotsTests
    {
        /// <summary>
        /// Activates the farm feature after the site exists, so the licensing tests start from an
        /// installed product.
        /// </summary>
        static SPSite NewFarmWithSnapshots()
        {
            var site = Farm.New().Site;
            new SnapshotsFarmEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());
            return site;
        }

        [Fact]
        public void FeatureStartsTheTrialAndInstallsTheJob()
        {
            var site = Farm.New().Site;
            // Before activation the helper reports an expired trial.
            Assert.Equal(LicenseState.TrialExpired, new LicenseHelper().GetLicenseState(site));

            new SnapshotsFarmEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());

            Assert.NotNull(Farm.Job<SnapshotProcessingJobDefinition>());
        }

        [Fact]
        public void TrialExpiresAfterThirtyDays()
        {
            var site = NewFarmWithSnapshots();
            var license = new LicenseHelper();

            // Back-dating the install date by 10 days leaves 20 of the 30 trial days. The "o"
            // format writes a round-trip timestamp.
            SPFarm.Local.Properties[LicenseHelper.PROPERTY_INSTALLDATEUTC] = DateTime.UtcNow.AddDays(-10).ToString("o");
            Assert.Equal(LicenseState.TrialLicense, license.GetLicenseState(site));
            Assert.Equal(20, license.TrialDaysRemaining(site));

            // At exactly 30 days the remaining count reaches 0 and the state flips to expired.
            SPFarm.Local.Properties[LicenseHelper.PROPERTY_INSTALLDATEUTC] = DateTime.UtcNow.AddDays(-30).ToString("o");
            Assert.Equal(LicenseState.TrialExpired, license.GetLicenseState(site));
            Assert.Equal(0, license.TrialDaysRemaining(site));
        }

        [Fact]
        public void StoredValueThatIsNotALicenceLeavesTheProductInItsTrial()
        {
            var site = NewFarmWithSnapshots();

            // Stores a value under the license key that is not a licence, which must not end the
            // trial.
            SPFarm.Local.Properties["Landetor.PS.Snapshots_License"] = "anything";

            Assert.Equal(LicenseState.TrialLicense, new LicenseHelper().GetLicenseState(site));
        }
    }
}
