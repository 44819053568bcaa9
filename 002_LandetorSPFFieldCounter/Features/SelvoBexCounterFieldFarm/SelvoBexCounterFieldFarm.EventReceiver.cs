/*
 * Registers and unregisters this farm feature with the license manager. Activation and
 * installation both run the registration, and deactivation and uninstallation both run the
 * unregistration, so either may run more than once for one deployment. Each path runs elevated,
 * calls the license helper and then applies application content to the local server through the
 * farm's SPWebService. Failures are logged and swallowed, so a licensing error never fails the
 * feature event.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Landetor.SPF.Fields.Utilities;

namespace Landetor.SPF.Fields.Counter.Features.SelvoBexCounterFieldFarm
{
    [Guid("bb8fbe89-2c78-498d-bae8-130fc61b55e2")]
    public class SelvoBexCounterFieldFarmEventReceiver : SPFeatureReceiver
    {
        #region Feature event methods
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            RegisterSelvoBexInstall(properties);
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            RegisterSelvoBexUninstall(properties);
        }

        /// <summary>
        /// Called when the feature has been installed.
        /// </summary>
        /// <param name="properties">The SPFeatureReceiverProperties describing the SPFeature.</param>
        /// <remarks>
        /// This is where the SelvoBex product code can be registered with the SelvoBex License Service.
        /// </remarks>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            RegisterSelvoBexInstall(properties);
        }

        /// <summary>
        /// Called when the feature is about to be uninstalled.
        /// </summary>
        /// <param name="properties">The SPFeatureReceiverProperties describing the SPFeature.</param>
        /// <remarks>
        /// This is where the SelvoBex product code can be unregistered with the SelvoBex License Service.
        /// </remarks>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            RegisterSelvoBexUninstall(properties);
        }

        #endregion

        public void RegisterSelvoBexInstall(SPFeatureReceiverProperties properties)
        {
            #region SelvoBex License Manager Registration

            // Elevated so the license call and farm-service access run as the application pool
            // account rather than the user who triggered the feature.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                try
                {
                    try
                    {
                        LicenseHelper objLicenseHelper = new LicenseHelper();
                        objLicenseHelper.RegisterAppInstall();

                        // The web service must be fetched from the local farm's services before
                        // application resources can be copied to this server.
                        SPWebService service = SPFarm.Local.Services.GetValue<SPWebService>();
                        service.ApplyApplicationContentToLocalServer();
                    }
                    catch (Exception ex)
                    {
                        string strErrorMessage = "Unable to register with the SelvoBex License Manager";
                        ULSLoggingService.LogError(string.Format("{0}, {1}", strErrorMessage, ex.ToString()));
                        // The inner catch logs the full exception with a message and rethrows only
                        // that message; the outer catch logs it again and ends there, so no
                        // exception leaves the delegate.
                        throw(new ApplicationException(strErrorMessage));
                    }
                }
                catch (Exception ex)
                {
                    ULSLoggingService.LogError(ex.ToString());
                }
            });

            #endregion
        }

        public void RegisterSelvoBexUninstall(SPFeatureReceiverProperties properties)
        {
            #region SelvoBex License Manager Registration

            // Mirrors the install path, calling RegisterAppUninstall instead of
            // RegisterAppInstall.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                try
                {
                    try
                    {
                        LicenseHelper objLicenseHelper = new LicenseHelper();
                        objLicenseHelper.RegisterAppUninstall();

                        SPWebService service = SPFarm.Local.Services.GetValue<SPWebService>();
                        service.ApplyApplicationContentToLocalServer();
                    }
                    catch (Exception ex)
                    {
                        string strErrorMessage = "Unable to unregister with the SelvoBex License Manager";
                        ULSLoggingService.LogError(string.Format("{0}, {1}", strErrorMessage, ex.ToString()));
                        throw (new ApplicationException(strErrorMessage));
                    }
                }
                catch (Exception ex)
                {
                    ULSLoggingService.LogError(ex.ToString());
                }
            });

            #endregion
        }
    }
}
