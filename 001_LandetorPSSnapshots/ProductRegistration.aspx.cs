/*
 * Drives a SharePoint layouts page where an administrator licenses the product for the current
 * site collection. There are two routes: exchange a request blob and a license file by hand, or
 * activate online with a product key. On the first GET, InitPage runs with elevated privileges,
 * asks LicenseHelper for the license state and trial days, and picks one of three views; it also
 * probes the activation endpoint to decide which step buttons appear. Each button handler then
 * hides and shows InputFormSection panels and buttons to move the user to the next step. The
 * install and activate handlers pass license text to LicenseHelper.SaveLicenseOrExtend and report
 * the outcome with a script alert, and any probe trace collected during the request is written
 * into a hidden paragraph at PreRender.
 */
using System;
using System.Resources;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using Landetor.PS.Snapshots.Licensing;
using Landetor.PS.Snapshots.WSProductActivationService;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Net;


namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Derives from LayoutsPageBase, so it is served from the SharePoint layouts folder; the
    /// protected control fields below are bound by name to controls declared in the matching
    /// markup.
    /// </summary>
    public class ProductRegistration : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        /// <summary>
        /// Trace text for the current request only: OnlineActivationUrl clears and refills it and
        /// Page_PreRender renders it, so on postbacks that never probe it stays empty.
        /// </summary>
        private string ProbeLog = string.Empty;
        /// <summary>
        /// Returns the activation endpoints in the order they are probed; OnlineActivationUrl
        /// returns the first one that answers, so each added entry acts as a fallback after the
        /// earlier ones.
        /// </summary>
        private string[] ActivationSites()
        {

            string[] output = new string[1];
            output[0] = "https://activate.licensing.example/ProductActivationService.asmx";
            
                      
            return output;
        }

        /// <summary>
        /// Shown in the version box by InitPage; it is a fixed string, not read from the assembly.
        /// </summary>
        private   string Version = "2013.2.7";
        /// <summary>
        /// Relative target used by Cancel and by the client-side navigation after a license or
        /// trial extension is saved.
        /// </summary>
        private const string APP_MANAGEMENT_URL = "/applications.aspx";


        /// <summary>
        /// The handlers set Visible on the six registration panels (registration, trial, not
        /// registered, request, install, activation) together, so each step shows exactly one of
        /// them; the version and database panels are not touched here.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsVersionDetails;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsDatabaseDetails;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsRegistrationDetails;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsTrialRegistrationDetails;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsNotRegistered;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsRequestLicense;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsInstallLicense;
        protected Microsoft.SharePoint.WebControls.InputFormSection ifsActivation;        
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected TextBox txtLicenseRequestBlob;
        protected InputFormTextBox txtTrialDaysRemaining;        
        protected InputFormTextBox txtVersionNumber;
        protected InputFormTextBox txtDatabaseVersion;

        protected Literal literalSchemaUpdate;

        /// <summary>
        /// Step buttons whose visibility, like the panels', is set on the server and carried across
        /// postbacks in view state.
        /// </summary>
        protected Button btnRequestLicense;
        protected Button btnUploadLicense;
        protected Button btnInstallLicense;
        protected Button btnActivateLicense;

        protected Button btnActivate;

        protected FileUpload filLicense;

        protected TextBox txtProductKey;


        /// <summary>
        /// Hooks PreRender on every request but builds the initial view only on the first GET; on
        /// postbacks the click handlers adjust the view instead. InitPage runs under
        /// RunWithElevatedPrivileges, so the license lookup and the probe run as the application
        /// pool identity rather than the signed-in user.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PreRender += Page_PreRender;

            if (!IsPostBack)
            {
                Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    InitPage();
                });
            }
        }

        protected Literal litProbeLog;

        /// <summary>
        /// Adds a new Literal holding the probe trace to the page's controls inside a hidden
        /// paragraph, so it is in the HTML source but not displayed; PreRender runs after click
        /// handlers, so a probe made in btnActivate_Click is included.
        /// </summary>
        void Page_PreRender(object sender, EventArgs e)
        {
            EnsureChildControls();
            litProbeLog = new Literal();
            litProbeLog.Text = string.Format("<p style='display:none'>\nProbeLog:\n{0}\n</p>", ProbeLog);
            this.Page.Controls.Add(litProbeLog);

        }

        /// <summary>
        /// Passing false and then calling CompleteRequest ends the request without the
        /// ThreadAbortException that a plain Response.Redirect raises.
        /// </summary>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(APP_MANAGEMENT_URL, false);
            Context.ApplicationInstance.CompleteRequest();

        }

        /// <summary>
        /// First step of the manual flow: builds a license request for the current site collection,
        /// shows it in the request panel for the user to copy, and ends with Upload as the only
        /// visible step button.
        /// </summary>
        protected void btnRequestLicense_Click(object sender, EventArgs e)
        {

            ifsRegistrationDetails.Visible = false;
            ifsTrialRegistrationDetails.Visible = false;
            ifsNotRegistered.Visible = false;
            ifsRequestLicense.Visible = true;
            ifsInstallLicense.Visible = false;
            ifsActivation.Visible = false;
            LicenseHelper lh = new LicenseHelper();
            txtLicenseRequestBlob.Text = lh.GenerateLicenseRequest(SPContext.Current.Site);
            btnUploadLicense.Visible = false;
            btnInstallLicense.Visible = false;


            btnUploadLicense.Visible = true;
            btnRequestLicense.Visible = false;
            btnActivateLicense.Visible = false;
            btnActivate.Visible = false;


        }

        /// <summary>
        /// Second manual step: switches to the install panel with its file picker and shows only
        /// the Install button; no file is read yet.
        /// </summary>
        protected void btnUploadLicense_Click(object sender, EventArgs e)
        {

            ifsRegistrationDetails.Visible = false;
            ifsTrialRegistrationDetails.Visible = false;
            ifsNotRegistered.Visible = false;
            ifsRequestLicense.Visible = false;
            ifsInstallLicense.Visible = true;
            ifsActivation.Visible = false;
            btnUploadLicense.Visible = false;

            btnRequestLicense.Visible = false;
            btnActivateLicense.Visible = false;
            btnActivate.Visible = false;

            btnInstallLicense.Visible = true;
        }

        /// <summary>
        /// Opens the online activation panel where the product key is typed, leaving Activate as
        /// the only step button.
        /// </summary>
        protected void btnActivateLicense_Click(object sender, EventArgs e)
        {

            ifsActivation.Visible = true;
            ifsRegistrationDetails.Visible = false;
            ifsTrialRegistrationDetails.Visible = false;
            ifsNotRegistered.Visible = false;
            ifsRequestLicense.Visible = false;
            ifsInstallLicense.Visible = false;
            btnActivate.Visible = true;

            btnUploadLicense.Visible = false;
            btnRequestLicense.Visible = false;

            btnActivateLicense.Visible = false;
            btnInstallLicense.Visible = false;


        }

        /// <summary>
        /// With no file chosen it only alerts. Otherwise it reads the upload as text and passes it
        /// to SaveLicenseOrExtend: true means a full license was installed and false means a trial
        /// extension was applied. Both outcomes alert and then send the browser to the application
        /// management page. Any exception, whether from reading or from LicenseHelper, shows the
        /// invalid-or-error alert and leaves the page in place.
        /// </summary>
        protected void btnInstallLicense_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(filLicense.FileName))
            {
               
                Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseFileMissing", string.Format("<script>alert('{0}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_SelectLicense)));            }
            else
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filLicense.FileContent))
                    {
                        string license = sr.ReadToEnd();
                        LicenseHelper lh = new LicenseHelper();
                        if (lh.SaveLicenseOrExtend(SPContext.Current.Site, license))
                        {
                            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseOK", string.Format("<script>alert('{0}'); window.navigate('{1}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_LicenseInstalled), APP_MANAGEMENT_URL));

                        }
                        else
                        {
                            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "TrialOK", string.Format("<script>alert('{0}'); window.navigate('{1}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_TrialExtended), APP_MANAGEMENT_URL));
                        }
                    }


                }
                catch
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseBAD", string.Format("<script>alert('{0}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_LicenseInvalidOrError)));
                }
            }

        }

        /// <summary>
        /// Online activation. The product key must parse as a GUID, or the Guid constructor throws
        /// and the error alert is shown. The endpoint comes from a fresh probe, and the service is
        /// called with the process's default credentials. The service returns a license or
        /// trial-extension string built from the key and a new request for this site collection.
        /// </summary>
        protected void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                Guid productKey = new Guid(txtProductKey.Text);
                ProductActivationService pas = new ProductActivationService();

                pas.Url = OnlineActivationUrl();
                pas.Credentials = CredentialCache.DefaultCredentials;


                LicenseHelper lh = new LicenseHelper();
                string licenseRequest = lh.GenerateLicenseRequest(SPContext.Current.Site);


                string license = pas.CreateProductLicenseOrTrialExtensionString(productKey, licenseRequest);  
                license = SPHttpUtility.HtmlEncode(license);
                                          
                // Same outcome rule as btnInstallLicense_Click: true installs a license and false
                // extends the trial; the catch covers parse, network and save failures alike.
                if (lh.SaveLicenseOrExtend(SPContext.Current.Site, SPHttpUtility.HtmlDecode(license)))
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseOK", string.Format("<script>alert('{0}'); window.navigate('{1}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_LicenseInstalled), APP_MANAGEMENT_URL));


                }
                else
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "TrialOK", string.Format("<script>alert('{0}'); window.navigate('{1}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_TrialExtended), APP_MANAGEMENT_URL));
                }


            }
            catch
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseBAD", string.Format("<script>alert('{0}');</script>", ResourceHelper.GetLocalizedString(ResourceElement.Message_LicenseInvalidOrError)));
            }
        }

        /// <summary>
        /// Chooses the starting view. A fully licensed site shows registration details and no step
        /// buttons; otherwise a positive trial day count shows the trial panel with that count, and
        /// zero or fewer days shows the not-registered panel. For example, 12 remaining days gives
        /// the trial panel showing 12, and 0 gives not-registered.
        /// </summary>
        private void InitPage()
        {
            txtVersionNumber.Text = Version;
            


            LicenseHelper licenseHelper = new LicenseHelper();


            if (licenseHelper.GetLicenseState(SPContext.Current.Site) == LicenseState.FullyLicensed)
            {
                //Registered licensed view

                ifsRegistrationDetails.Visible = true;
                ifsTrialRegistrationDetails.Visible = false;
                ifsNotRegistered.Visible = false;
                ifsInstallLicense.Visible = false;
                ifsRequestLicense.Visible = false;
                ifsActivation.Visible = false;

                btnRequestLicense.Visible = false;
                btnUploadLicense.Visible = false;
                btnInstallLicense.Visible = false;
                btnActivateLicense.Visible = false;
                btnActivate.Visible = false;

            }
            else
            {
                if (licenseHelper.TrialDaysRemaining(SPContext.Current.Site) <= 0)
                {
                    //Not registered at all view
                    ifsNotRegistered.Visible = true;
                    ifsTrialRegistrationDetails.Visible = false;
                    ifsRegistrationDetails.Visible = false;
                    ifsInstallLicense.Visible = false;
                    ifsRequestLicense.Visible = false;
                    ifsActivation.Visible = false;

                }
                else
                {
                    ifsTrialRegistrationDetails.Visible = true;
                    ifsNotRegistered.Visible = false;
                    ifsRegistrationDetails.Visible = false;
                    ifsInstallLicense.Visible = false;
                    ifsRequestLicense.Visible = false;
                    ifsActivation.Visible = false;
                    txtTrialDaysRemaining.Text = licenseHelper.TrialDaysRemaining(SPContext.Current.Site).ToString();

                }


                // Only unlicensed sites probe the service. A reachable endpoint offers Activate
                // License, otherwise the manual Request and Upload pair is shown; Install and
                // Activate appear only later, from the step handlers.
                bool canActivateOnline = CanActivateOnline();
                btnRequestLicense.Visible = !canActivateOnline;
                btnUploadLicense.Visible = !canActivateOnline;
                btnActivateLicense.Visible = canActivateOnline;
                btnInstallLicense.Visible = false;
                btnActivate.Visible = false;

            }
        }


        /// <summary>
        /// Accepts a server certificate only when the framework found no SSL policy errors and the
        /// lower-cased subject contains the expected host fragment; any other certificate makes the
        /// HTTPS handshake fail.
        /// </summary>
        private static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                System.Security.Cryptography.X509Certificates.X509Chain chain,System.Net.Security.SslPolicyErrors errors)
        {
                if (errors == System.Net.Security.SslPolicyErrors.None && certificate.Subject.ToLower().Contains("licensing.example"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
        }

        private string OnlineActivationUrl()
        {
            
            // The ServicePointManager callback applies to HTTPS connections across the application
            // domain, not only to this proxy.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;

            // Each endpoint is tried in turn: a non-empty TestConnection reply counts as reachable
            // and returns that URL at once, while an exception is logged before moving on. With
            // the single endpoint throwing, the log holds a Trying line and a Failed line with the
            // exception message, and the result is empty.
            ProbeLog = string.Empty;
            foreach (string uri in ActivationSites())
            {
                try
                {
                    ProductActivationService pas = new ProductActivationService();
                    pas.Url = uri ;
                    pas.Credentials = CredentialCache.DefaultCredentials;

                    ProbeLog += string.Format("\nTrying {0}", uri);
                    if (!string.IsNullOrEmpty(pas.TestConnection()))
                    {
                        ProbeLog += string.Format("\nSuccess: {0}", uri);
                        return uri;
                    }
                }
                catch (Exception ex)
                {
                    ProbeLog += string.Format("\nFailed {0} with {1}", uri, ex.Message);    
                }
            }

            // Empty means no endpoint answered, which CanActivateOnline reports as false.
            return string.Empty;
        }

        /// <summary>
        /// Runs a full probe on every call, so it also refreshes ProbeLog.
        /// </summary>
        private bool CanActivateOnline()
        {
            return  !string.IsNullOrEmpty(OnlineActivationUrl());
        }
    }
}
