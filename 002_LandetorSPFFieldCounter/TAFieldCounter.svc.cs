/*
 * Exposes the counter field to client script through a WCF service that runs in ASP.NET
 * compatibility mode, with data contracts for its requests and responses. Each operation opens the
 * site and web named in the request, finds the list and fields by GUID, and answers with a string
 * or an array. Failures are logged under the Information category and returned as an error string
 * or null instead of a fault. GetCounter, GetReadOnly and GetAllFieldInfo check the license state
 * first, while GetSeedsForScope does not and runs with elevated privileges.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Services;
using Landetor.SPF.Fields.Counter.Class.Utility;
using Landetor.SPF.Fields.Utilities;

namespace Landetor.SPF.Fields.Counter
{
    #region Request/Response Classes

    /// <summary>
    /// Counter Request
    /// </summary>
    [DataContract]
    public class CounterRequest
    {
        /// <summary>
        /// Absolute URL passed to the SPSite constructor; OpenWeb then opens the web that this URL
        /// points at.
        /// </summary>
        [DataMember]
        public string WebUrl { get; set; }

        /// <summary>
        /// GUID text; a malformed value makes the Guid constructor throw, and the operations catch
        /// that.
        /// </summary>
        [DataMember]
        public string ListGuid { get; set; }

        [DataMember]
        public string FieldGuid { get; set; }
    }

    /// <summary>
    /// Field Info Request
    /// </summary>
    [DataContract]
    public class FieldInfoRequest
    {
        [DataMember]
        public string WebUrl { get; set; }

        [DataMember]
        public string ListGuid { get; set; }
    }

    /// <summary>
    /// Seed Name Request
    /// </summary>
    [DataContract]
    public class SeedNamesRequest
    {
        /// <summary>
        /// The site URL and WebGuid together select the web from AllWebs; ListGuid is read only
        /// when Scope resolves to List.
        /// </summary>
        [DataMember]
        public string SiteUrl { get; set; }

        [DataMember]
        public string WebGuid { get; set; }

        [DataMember]
        public string ListGuid { get; set; }

        /// <summary>
        /// Text that GetSPScopeFromString converts to a scope.
        /// </summary>
        [DataMember]
        public string Scope { get; set; }
    }

    /// <summary>
    /// Seed Name Response
    /// </summary>
    [DataContract]
    public class SeedNameResponse
    {
        /// <summary>
        /// Copied from SeedInfo.SeedKey by GetSeedsForScope, with Name copied alongside it.
        /// </summary>
        [DataMember]
        public string SeedKey { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Field Counter Response
    /// </summary>
    public class FieldInfoResponse
    {
        [DataMember]
        public string FieldInternalName { get; set; }

        /// <summary>
        /// The text "True" or "False" from bool.ToString, forced to "False" when the trial has
        /// expired.
        /// </summary>
        [DataMember]
        public string UserEditable { get; set; }
    }

    #endregion
}


namespace Landetor.SPF.Fields.Counter
{
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Required)]
    public  class TACounterService : ITACounterService
    {
        #region Methods

        /// <summary>
        /// Get the Counter Field Value.
        /// </summary>
        public string GetCounter(CounterRequest vobjCounterRequest)
        {
            LicenseHelper licenseHelper = new LicenseHelper();
            var licState = licenseHelper.GetLicenseState();

            switch (licState)
            {
                case LicenseManager.LicenseState.SubscriptionActive:
                case LicenseManager.LicenseState.TrialLicense:

                    try
                    {
                        using (SPSite site = new SPSite(vobjCounterRequest.WebUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                TAFieldCounter fieldCounter = web.Lists[new Guid(vobjCounterRequest.ListGuid)].Fields[new Guid(vobjCounterRequest.FieldGuid)] as TAFieldCounter;
                                return TAFieldCounterUtility.GetNextSeedValue(fieldCounter);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ULSLoggingService.LogMessage("Information", ex.Message + "\n" + ex.StackTrace);
                        return "error," + ex.Message;
                    }

                default:
                    ULSLoggingService.LogMessage("Information", "Counter Field trial expired or error");
                    return "Error,Trial period has expired or an error occurred!";
            }

        }

        /// <summary>
        /// Get whether the Counter Field is read only.
        /// </summary>
        public string GetReadOnly(CounterRequest vobjCounterRequest)
        {
            var licenseHelper = new LicenseHelper();
            var licState = licenseHelper.GetLicenseState();

            switch (licState)
            {
                case LicenseManager.LicenseState.TrialExpired:
                    {
                        ULSLoggingService.LogMessage("Information", "Counter Field trial Expired");
                        return "true";
                    }
            }
            try
            {
                using (SPSite site = new SPSite(vobjCounterRequest.WebUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        TAFieldCounter fieldCounter = web.Lists[new Guid(vobjCounterRequest.ListGuid)].Fields[new Guid(vobjCounterRequest.FieldGuid)] as TAFieldCounter;
                        return (!fieldCounter.UserEditable).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ULSLoggingService.LogMessage("Information", ex.Message + "\n" + ex.StackTrace);
                return "error," + ex.Message;
            }

        }

        /// <summary>
        /// Get Seeds
        /// </summary>
        public SeedNameResponse[] GetSeedsForScope(SeedNamesRequest vobjSeedNamesRequest)
        {
            SPScope enmSPScope;
            SeedNameResponse[] objSeedNameResponses;
            try
            {
                enmSPScope = TAFieldCounterUtility.GetSPScopeFromString(vobjSeedNamesRequest.Scope);
                
                // Assigned before the anonymous method because a captured local must be definitely
                // assigned before it is read after the call.
                objSeedNameResponses = null;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(vobjSeedNamesRequest.SiteUrl))
                        {
                            using (SPWeb web = site.AllWebs[new Guid(vobjSeedNamesRequest.WebGuid)])
                            {
                                SPList list = null;
                                // Only List scope needs a list; for Web and SiteCollection the
                                // utility receives null together with the web.
                                if (enmSPScope == SPScope.List)
                                {
                                    list = web.Lists[new Guid(vobjSeedNamesRequest.ListGuid)];
                                }
                                List<SeedInfo> lstSeedInfos = TAFieldCounterUtility.GetSeedsForScope(list, web, enmSPScope);
                                objSeedNameResponses = (from v in lstSeedInfos
                                                      select new SeedNameResponse()
                                                      {
                                                          SeedKey = v.SeedKey,
                                                          Name = v.Name
                                                      }).ToArray();
                            }
                        }
                });

                return objSeedNameResponses;
            }
            catch(Exception ex)
            {
                ULSLoggingService.LogMessage("Information", ex.Message + "\n" + ex.StackTrace);
            }


                return null;
        
        }

        /// <summary>
        /// Get All Field Info
        /// </summary>
        public FieldInfoResponse[] GetAllFieldInfo(FieldInfoRequest vobjFieldInfoRequest)
        {
            List<FieldInfoResponse> lstFieldInfoResponses = new List<FieldInfoResponse>();

            var licenseHelper = new LicenseHelper();
            var licState = licenseHelper.GetLicenseState();
            bool blnTrialExpired = false;

            switch (licState)
            {
                case LicenseManager.LicenseState.TrialExpired:
                    {
                        ULSLoggingService.LogMessage("Information", "Counter Field trial Expired");
                        blnTrialExpired = true;
                        break;
                    }
            }

            try
            {
                using (SPSite site = new SPSite(vobjFieldInfoRequest.WebUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        var objList = web.Lists[new Guid(vobjFieldInfoRequest.ListGuid)];
                        foreach (SPField objField in objList.Fields)
                        {
                            TAFieldCounter fieldCounter = objField as TAFieldCounter;
                            if (fieldCounter != null)
                            {
                                var userEditable = blnTrialExpired ? false.ToString() : fieldCounter.UserEditable.ToString();
                                lstFieldInfoResponses.Add(
                                    new FieldInfoResponse()
                                        {
                                            FieldInternalName = fieldCounter.InternalName,
                                            UserEditable = userEditable
                                        });
                            }
                        }

                        return lstFieldInfoResponses.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                ULSLoggingService.LogMessage("Information", ex.Message + "\n" + ex.StackTrace);
                return null;
            }
        }

        #endregion

    }
}
