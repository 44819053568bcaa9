/*
 * Serves a SharePoint layouts page that shows the license state of one product, picked by the
 * AppCode query-string value, and walks the user through licensing it. On the first load, InitPage
 * runs with elevated privileges. It fills the texts from the product list item, shows one of three
 * status panels according to the LicenseState, and probes the activation web service to choose
 * between the offline request/upload buttons and the online activation button. Each button click
 * then shows a single panel and swaps the visible buttons, like the steps of a small wizard.
 * Installing a file and activating online both pass a license string to
 * SelvoBexLicense.ActivateOrExtend and report the outcome through a client-side alert and
 * redirect.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.Security;
using Newtonsoft.Json;

namespace Landetor.SPF.LicenseManager.Layouts.Landetor.SPF.LicenseManager
{
    /// <summary>
    /// The protected control fields at the bottom are filled by ASP.NET from the control IDs in the
    /// page markup, except litProbeLog, which Page_PreRender creates.
    /// </summary>
    public class SelvoBexItem : LayoutsPageBase
    {
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            // Cancel changes nothing and returns to the apps page path that Navigator supplies.
            Response.Redirect(Navigator.SelvoBexAppsPath());
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // PreRender is hooked on every request, postbacks included, so the probe log is always
            // written. It is written after the click handlers have run, so it includes a probe
            // made by btnActivate_Click.
            PreRender += Page_PreRender;
            // InitPage runs only on the first request; on postbacks the panel and button
            // visibility comes back from view state, and the click handlers change it from there.
            if (!IsPostBack)
            {
                // Elevation runs InitPage as the application pool account, so product and license
                // data are read whatever the current user's rights. The probe's DefaultCredentials
                // then also belong to that account.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    InitPage();
                });
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            this.EnsureChildControls();
            // display:none hides the log on screen but leaves it readable in the page source,
            // which makes it useful for checking why online activation was not offered.
            litProbeLog = new Literal() { Text = "<p style='display:none'>\nProbeLog:\n" + mOnlineStatusProbeLog + "\n</p>" };
            this.Page.Controls.Add(litProbeLog);
        }

        protected void btnRequestLicense_Click(object sender, EventArgs e)
        {
            // Shows only the request panel and fills its text box with a fresh activation request
            // for this AppCode; Upload is left as the single next step.
            ifsRegistrationDetails.Visible = false;
            ifsTrialRegistrationDetails.Visible = false;
            ifsNotRegistered.Visible = false;
            ifsRequestLicense.Visible = true;
            ifsInstallLicense.Visible = false;
            ifsActivation.Visible = false;
            var Lic = new SelvoBexLicense(Request.QueryString["AppCode"]);
            txtLicenseRequestBlob.Text = Lic.GenerateActivationRequest();
            btnUploadLicense.Visible = false;
            btnInstallLicense.Visible = false;
            btnUploadLicense.Visible = true;
            btnRequestLicense.Visible = false;
            btnActivateLicense.Visible = false;
            btnActivate.Visible = false;
        }

        protected void btnUploadLicense_Click(object sender, EventArgs e)
        {
            // Moves to the install panel, where the file upload control and the Install button are
            // the only actions.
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

        protected void btnActivateLicense_Click(object sender, EventArgs e)
        {
            // Moves to the online activation panel, where the key text box and the Activate button
            // are the only actions.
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

        protected void btnInstallLicense_Click(object sender, EventArgs e)
        {
            // With no file chosen, FileName is empty, so the page only registers an alert and does
            // nothing else.
            if (string.IsNullOrEmpty(filLicense.FileName))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseFileMissing", "<script>alert('" + ResourceManager.GetLocalizedString("Message_SelectLicense") + "');</script>");
            }
            else
            {
                try
                {
                    // The whole upload is read as text and handed unchanged to ActivateOrExtend.
                    using (var rdr = new System.IO.StreamReader(filLicense.FileContent))
                    {
                        string licenceData = rdr.ReadToEnd();
                        var Lic = new SelvoBexLicense(Request.QueryString["AppCode"]);
                        // The return value only picks the message: true reports an installed
                        // license and false a trial extension, and both then send the browser to
                        // the apps page.
                        if (Lic.ActivateOrExtend(licenceData))
                        {
                            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseOK", "<script>alert('" + ResourceManager.GetLocalizedString("Message_LicenseInstalled") + "'); window.navigate('" + Navigator.SelvoBexAppsPath() + "');</script>");
                        }
                        else
                        {
                            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "TrialOK", "<script>alert('" + ResourceManager.GetLocalizedString("Message_TrialExtended") + "'); window.navigate('" + Navigator.SelvoBexAppsPath() + "');</script>");
                        }
                    }
                }
                catch
                {
                    // Any exception, whether from reading the file or from activation, ends here
                    // and shows the same generic invalid-or-error alert.
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseBAD", "<script>alert('" + ResourceManager.GetLocalizedString("Message_LicenseInvalidOrError") + "');</script>");
                }
            }
        }

        protected void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                // A key that is not in a GUID format makes this constructor throw FormatException,
                // which the catch below turns into the invalid-license alert.
                Guid KeyGuid = new Guid(txtActivationKey.Text);

                var WS = new WSProductActivationService.ProductActivationService();
                // This probes the activation site again and clears the probe log first; it returns
                // an empty string when no site answers.
                WS.Url = OnlineActivationUrl();
                WS.Credentials = System.Net.CredentialCache.DefaultCredentials;

                var Lic = new SelvoBexLicense(Request.QueryString["AppCode"]);
                string lReq = Lic.GenerateActivationRequest();
                // The service gets the key together with a newly generated activation request, and
                // its reply is the string that ActivateOrExtend consumes.
                var s = WS.CreateSubscriptionActivationOrTrialExtensionString(KeyGuid, lReq);
                s = Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlEncode(s);
                // HtmlDecode reverses the HtmlEncode on the previous line, so ActivateOrExtend
                // sees the service's text rather than entity-escaped text.
                if (Lic.ActivateOrExtend(Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlDecode(s)))
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseOK", "<script>alert('" + ResourceManager.GetLocalizedString("Message_LicenseInstalled") + "'); window.navigate('" + Navigator.SelvoBexAppsPath() + "');</script>");
                }
                else
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "TrialOK", "<script>alert('" + ResourceManager.GetLocalizedString("Message_TrialExtended") + "'); window.navigate('" + Navigator.SelvoBexAppsPath() + "');</script>");
                }
            }
            catch (Exception)
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(string), "LicenseBAD", "<script>alert('" + ResourceManager.GetLocalizedString("Message_LicenseInvalidOrError") + "');</script>");
            }
        }

        private void InitPage()
        {
            // The Description and SelvoBexAppVersion fields of this product list item supply every
            // product-specific text on the page.
            var Product = SelvoBexProduct.GetProduct(Request.QueryString["AppCode"]);
            txtVersionNumber.Text = Product["SelvoBexAppVersion"].ToString();

            WriteControls(Product);
            
            var Lic = new SelvoBexLicense(Request.QueryString["AppCode"]);
            var s = Lic.GetLicenseState();

            // SubscriptionActive shows the expiry date and the farm counts. TrialExpired or
            // CreditsConsumed shows the disabled panel. Any other state, including TrialLicense,
            // Violated and Error, falls to the trial panel with its days remaining.
            if (s == LicenseState.SubscriptionActive)
            {
                ifsRegistrationDetails.Visible = true;
                ifsTrialRegistrationDetails.Visible = false;
                ifsNotRegistered.Visible = false;
                ifsInstallLicense.Visible = false;
                ifsRequestLicense.Visible = false;
                ifsActivation.Visible = false;
                // .Date drops the time part before the value is formatted as a short date in the
                // current culture.
                txtActivationExpiryDate.Text = Lic.EstimateSubscriptionExpiryDate().Date.ToShortDateString();
                txtServerCount.Text = Lic.GetFarmServerCount().ToString();
                txtLogicalCPUCount.Text = Lic.GetFarmCPUCount().ToString();
            }
            else
            if ((s == LicenseState.TrialExpired) || (s == LicenseState.CreditsConsumed))
            {
                ifsNotRegistered.Visible = true;
                ifsTrialRegistrationDetails.Visible = false;
                ifsRegistrationDetails.Visible = false;
                ifsInstallLicense.Visible = false;
                ifsRequestLicense.Visible = false;
                ifsActivation.Visible = false;
                txtExpiredStatus.Text = Conversions.ConvertLicenseStateToText(s);
            }
            else
            {
                ifsTrialRegistrationDetails.Visible = true;
                ifsNotRegistered.Visible = false;
                ifsRegistrationDetails.Visible = false;
                ifsInstallLicense.Visible = false;
                ifsRequestLicense.Visible = false;
                ifsActivation.Visible = false;
                txtTrialDaysRemaining.Text = Lic.TrialDaysRemaining().ToString();
            }

            // This makes a live call to each activation site (one site, with a 5-second timeout)
            // while the page loads. If a site answers, the online button replaces the
            // request/upload pair; otherwise the pair is shown and the online button is hidden.
            var CanActivate = CanActivateOnline();
            btnRequestLicense.Visible = !CanActivate;
            btnUploadLicense.Visible = !CanActivate;
            lblActivationHost.Text = mActivationHost;
            btnActivateLicense.Visible = CanActivate;

            // Install and Activate stay hidden at first; only the upload and online-activation
            // clicks reveal them.
            btnInstallLicense.Visible = false;
            btnActivate.Visible = false;
        }

        /// <summary>
        /// Every {0} in a format string takes the same product Description, so the title and all
        /// panel texts name the same product.
        /// </summary>
        private void WriteControls(SPListItem product)
        {
            var LabelString = product["Description"].ToString();
            PageTitleValue.Text = LabelString;
            PageTitleAreaTitleValue.Text = LabelString;
            VersionDescription.Text = string.Format(@"The version of '{0}' installed in this SharePoint farm.", LabelString);
            ifsRegistrationDetailsDescription.Text = string.Format(@"Your copy of '{0}' is fully registerd.<br>Thank you.", LabelString);
            ifsTrialRegistrationDetailsDescription.Text = string.Format(@"Your copy of '{0}' is registered for a trial period.<br>We hope your trial experience is satisfactory and you find '{0}' meets your needs.<br>Once this trial period has lapsed the '{0}' will be disabled.", LabelString);
            ifsNotRegisteredDescription.Text = string.Format(@"Your copy of '{0}' has been disabled. The trial period has lapsed or your subscription has expired.<br>Thank you for trying out '{0}'. If it has met your needs you can purchase an Activation Key and apply it by clicking the 'Request' or 'Online Activation' button, if not you can un-install '{0}' by Removing the solution under Solution Management.", LabelString);
            ifsRequestLicenseDescription.Text = string.Format(@"Create an Activation Request for '{0}'.<br><br>This Activation Request string is required when applying an Activation Key for '{0}'.", LabelString);
            ifsInstallLicenseDescription.Text = string.Format(@"Apply an Activation license file for '{0}'.", LabelString);
            ifsActivationDescription.Text = string.Format(@"Activate your copy of '{0}' online", LabelString);
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors and the
        /// lower-cased subject contains the lower-cased activation host. For example, a subject
        /// naming the host's activate. subdomain passes, while a valid certificate for any other
        /// host fails.
        /// </summary>
        private static bool ValidateCertificate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None && certificate.Subject.ToLower().Contains(mActivationHost.ToLower()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Per-request text that OnlineActivationUrl builds and Page_PreRender prints; each probe
        /// clears it first, so only the latest probe shows.
        /// </summary>
        string mOnlineStatusProbeLog = string.Empty;

        /// <summary>
        /// Holds one candidate endpoint, the activate. subdomain of mActivationHost;
        /// OnlineActivationUrl tries the candidates in order.
        /// </summary>
        private string[] mActivationSites()
        {
            return new string[] { string.Format("https://activate.{0}/ProductActivationService.asmx", mActivationHost) };
        }

        private string OnlineActivationUrl()
        {
            // ServicePointManager's callback is process-wide, so it applies to every outgoing
            // HTTPS request in the application domain. When the delegate is combined, the result
            // returned by the last handler invoked is the one that counts.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (System.Net.Security.RemoteCertificateValidationCallback)Delegate.Combine(System.Net.ServicePointManager.ServerCertificateValidationCallback, new System.Net.Security.RemoteCertificateValidationCallback(ValidateCertificate));
            mOnlineStatusProbeLog = string.Empty;

            // The first site whose TestConnection returns non-empty text wins. Timeouts, rejected
            // certificates and other exceptions are logged, and the next site is tried.
            foreach (var item in mActivationSites())
            {
                try
                {
                    var WS = new WSProductActivationService.ProductActivationService();
                    // The 5000 ms timeout per probe limits how long a slow or unreachable site can
                    // hold up the page.
                    WS.Timeout = 5000;
                    WS.Url = item;
                    WS.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    mOnlineStatusProbeLog += "\nTrying " + item;
                    var Response = WS.TestConnection();
                    if (!string.IsNullOrEmpty(Response))
                    {
                        mOnlineStatusProbeLog += "\nSuccess: " + item;
                        return item;
                    }
                }
                catch (Exception e)
                {
                    mOnlineStatusProbeLog += "\nFailed " + item + " with " + e.Message;
                }
            }
            // An empty string means no site answered; CanActivateOnline and btnActivate_Click rely
            // on that.
            return string.Empty;
        }

        private bool CanActivateOnline()
        {
            // True only when a probe succeeded during this call; the result is not cached between
            // requests.
            return !string.IsNullOrEmpty(OnlineActivationUrl());
        }

        protected Literal litProbeLog;
        protected EncodedLiteral PageTitleValue;
        protected EncodedLiteral PageTitleAreaTitleValue;
        protected EncodedLiteral EncodedLiteral1;
        protected Label LabelMessage;
        protected Label LabelErrorMessage;
        protected ValidationSummary ValSummary;

        protected UserControl ifsVersionDetails;
        protected Literal VersionDescription;
        protected InputFormTextBox txtVersionNumber;

        protected UserControl ifsRegistrationDetails;
        protected Literal ifsRegistrationDetailsDescription;
        protected InputFormTextBox txtActivationExpiryDate;
        protected InputFormTextBox txtServerCount;
        protected InputFormTextBox txtLogicalCPUCount;

        protected UserControl ifsTrialRegistrationDetails;
        protected Literal ifsTrialRegistrationDetailsDescription;
        protected InputFormTextBox txtTrialDaysRemaining;

        protected UserControl ifsNotRegistered;
        protected Literal ifsNotRegisteredDescription;
        protected InputFormTextBox txtExpiredStatus;

        protected UserControl ifsRequestLicense;
        protected Literal ifsRequestLicenseDescription;
        protected TextBox txtLicenseRequestBlob;

        protected UserControl ifsInstallLicense;
        protected Literal ifsInstallLicenseDescription;
        protected FileUpload filLicense;

        protected UserControl ifsActivation;
        protected Literal ifsActivationDescription;
        protected UserControl ifcActivation;
        protected TextBox txtActivationKey;
        protected RequiredFieldValidator vldActivationKeyRequired;
        protected Label lblActivationHost;

        protected Button btnRequestLicense;
        protected Button btnUploadLicense;
        protected Button btnInstallLicense;
        protected Button btnActivateLicense;
        protected Button btnActivate;

        protected Button btnCancel;

        /// <summary>
        /// The same host builds the endpoint URL, is checked against the certificate subject, and
        /// is shown to the user in lblActivationHost.
        /// </summary>
        private readonly static string mActivationHost = @"activation-vendor.example";
    }
}
