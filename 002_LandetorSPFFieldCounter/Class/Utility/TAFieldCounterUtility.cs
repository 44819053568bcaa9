/*
 * Issues and lists counter seeds kept in SharePoint web property bags. Each seed is one property
 * whose key starts with a scope prefix and whose value reads "name,scope,last
 * number,prefix,width". GetSeedsForScope picks the web that holds a scope's seeds (the list's web,
 * the given web, or the root web), matches keys by that scope's prefix and parses them into
 * SeedInfo objects. GetNextSeedValue, guarded by a license check and a shared mutex, reads a
 * field's seed under elevated privileges, formats the following number and writes it back. It
 * returns the formatted value, text starting with "error," or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;
using Landetor.SPF.Fields.Counter.Class.Utility;
using Landetor.SPF.LicenseManager;
using Landetor.SPF.Fields.Utilities;

namespace Landetor.SPF.Fields.Counter.Class.Utility
{
    public class TAFieldCounterUtility
    {
        /// <summary>
        /// Matches the exact, case-sensitive names produced by ToString, so "Web" parses but "web"
        /// does not; Invalid and WebApplication are rejected like any unknown text.
        /// </summary>
        public static SPScope GetSPScopeFromString(string vstrScope)
        {
            if (string.IsNullOrEmpty(vstrScope))
            {
                throw new ArgumentException("Parameter vstrScope can not be null or empty.");
            }

            if (vstrScope.Equals(SPScope.List.ToString()))
            {
                return SPScope.List;
            }
            else if (vstrScope.Equals(SPScope.Web.ToString()))
            {
                return SPScope.Web;
            }
            else if (vstrScope.Equals(SPScope.SiteCollection.ToString()))
            {
                return SPScope.SiteCollection;
            }

            throw new NotSupportedException("Scope " + vstrScope + "is not supported.");
        }

        /// <summary>
        /// Each supported scope is passed unchanged to the helper; any other value, such as Invalid
        /// or WebApplication, throws ArgumentException.
        /// </summary>
        public static List<SeedInfo> GetSeedsForScope(SPList list, SPWeb listParentWeb, SPScope scope)
        {
            switch (scope)
            {
                case SPScope.List:
                    return GetSeedsForScopeHelper(list, listParentWeb, SPScope.List);

                case SPScope.Web:
                    return GetSeedsForScopeHelper(list, listParentWeb, SPScope.Web);

                case SPScope.SiteCollection:
                    return GetSeedsForScopeHelper(list, listParentWeb, SPScope.SiteCollection);
            }

            throw new ArgumentException("Scope " + scope.ToString() + " is not supported.");
        }

        /// <summary>
        /// List scope needs a non-null list, since both its web and its prefix come from it; Web
        /// and SiteCollection scopes read from listParentWeb or that web's site root web.
        /// </summary>
        public static List<SeedInfo> GetSeedsForScopeHelper(SPList list, SPWeb listParentWeb, SPScope scope)
        {
            SPWeb objSPWeb;

            string strSeedKeyPrefix = string.Empty;

            if (scope == SPScope.List)
            {
                objSPWeb = list.ParentWeb;
                strSeedKeyPrefix = TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.List, list, objSPWeb);
            }
            else if (scope == SPScope.Web)
            {
                objSPWeb = listParentWeb;
                strSeedKeyPrefix = TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.Web, list, objSPWeb);
            }
            else if (scope == SPScope.SiteCollection)
            {
                objSPWeb = listParentWeb.Site.RootWeb;
                strSeedKeyPrefix = TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.SiteCollection, list, objSPWeb);
            }
            else
            {
                throw new ArgumentException("Invalid argument for vobjScope parameter.");
            }

            List<SeedInfo> lstSeedInfoResults = new List<SeedInfo>();

            // Web and site-collection prefixes are fixed strings, so seeds of those scopes are
            // told apart only by which web's property bag is read, while list seeds also carry the
            // list ID in the key.
            foreach (string strSeedKey in objSPWeb.Properties.Keys)
            {
                if (strSeedKey.StartsWith(strSeedKeyPrefix))
                {
                    string strPropBagValue = objSPWeb.Properties[strSeedKey];

                    // Keys with an empty value produce no SeedInfo.
                    if (!string.IsNullOrEmpty(strPropBagValue))
                    {
                        string[] arrStrPropBagValues = strPropBagValue.Split(new char[] { ',' });

                        SeedInfo objSeedInfo = new SeedInfo();
                        objSeedInfo.SeedKey = strSeedKey;

                        // Tokens are assigned by position; tokens after the fifth are ignored, and
                        // missing trailing tokens leave their properties at defaults (null text,
                        // zero numbers).
                        for (int intI = 0; intI < arrStrPropBagValues.Length; intI++)
                        {
                            switch (intI)
                            {
                                case SeedInfo.mint_PropBag_SeedName_Pos:
                                    objSeedInfo.Name = arrStrPropBagValues[intI];
                                    break;

                                case SeedInfo.mint_PropBag_Scope_Pos:
                                    // A scope token that is empty or not a supported name throws,
                                    // which aborts the whole listing.
                                    objSeedInfo.Scope = TAFieldCounterUtility.GetSPScopeFromString(arrStrPropBagValues[intI]);
                                    break;

                                case SeedInfo.mint_PropBag_NextValue_Pos:
                                    int intNextValue;
                                    // When this column was created NextValue is not set, so set it to 1 by default.
                                    if (Int32.TryParse(arrStrPropBagValues[intI], out intNextValue))
                                    {
                                        // The stored number is the last value issued, so the
                                        // number to come is shown: a stored "41" gives NextValue
                                        // 42, the same number GetNextSeedValue would hand out
                                        // next.
                                        objSeedInfo.NextValue = intNextValue + 1;
                                    }
                                    else
                                    {
                                        // An unparseable token, such as an empty one for a new
                                        // seed, means numbering starts at 1.
                                        objSeedInfo.NextValue = 1;
                                    }
                                    break;

                                case SeedInfo.mint_PropBag_Prefix_Pos:
                                    objSeedInfo.Prefix = arrStrPropBagValues[intI];
                                    break;

                                case SeedInfo.mint_PropBag_Width_Pos:
                                    int intWidth;
                                    if (Int32.TryParse(arrStrPropBagValues[intI], out intWidth))
                                    {
                                        objSeedInfo.Width = intWidth;
                                    }
                                    else
                                    {
                                        // Zero width means the number is not zero-padded.
                                        objSeedInfo.Width = 0;
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }

                        lstSeedInfoResults.Add(objSeedInfo);
                    }
                }
            }

            return lstSeedInfoResults;
        }

        /// <summary>
        /// Checks the license and then the field's seed key, and under the mutex reads, increments
        /// and saves the seed. Problems come back as message text rather than exceptions: an
        /// expired trial, consumed credits, a license violation, an empty key or a missing seed. An
        /// empty stored value or a non-numeric number token yields an empty string and leaves the
        /// seed unchanged.
        /// </summary>
        public static string GetNextSeedValue(TAFieldCounter vobjCounterField)
        {
            LicenseHelper objLicenseHelper = new LicenseHelper();
            LicenseState enmLicenseState = objLicenseHelper.GetLicenseState();
            // These three license states stop the call before any seed is touched; the message is
            // logged and returned as the value.
            if (enmLicenseState == LicenseState.TrialExpired || enmLicenseState == LicenseState.CreditsConsumed || enmLicenseState == LicenseState.Violated)
            {
                Landetor.SPF.Fields.Utilities.ULSLoggingService.LogMessage("Information", "Counter Field trial Expired");
                return "error,Trial period has expired!";
            }
            if (string.IsNullOrEmpty(vobjCounterField.GetSeedKey()))
            {
                return "error, Seed key of column  is empty.";
            }

            SPScope spScope = vobjCounterField.GetSeedScope();
            string strSeedKey = vobjCounterField.GetSeedKey();
            SPWeb spwWeb = null;

            string strNextValue = string.Empty;

            // The read-increment-write below must not interleave between callers, or two items
            // could get the same number. Holding TAFieldCounter.MethodLocker serializes every
            // caller that uses this mutex, and the finally block releases it even when an
            // exception escapes.
            Mutex objMutex = TAFieldCounter.MethodLocker;
            objMutex.WaitOne();
            try
            {
                // List- and web-scoped seeds both live on the parent web of the field's list;
                // site-collection seeds live on the root web.
                if (spScope == SPScope.List || spScope == SPScope.Web)
                {
                    spwWeb = vobjCounterField.ParentList.ParentWeb;
                }
                else if (spScope == SPScope.SiteCollection)
                {
                    spwWeb = vobjCounterField.ParentList.ParentWeb.Site.RootWeb;
                }
                else
                {
                    throw new NotSupportedException("Scope " + spScope.ToString() + " is not supported.");
                }
                // The site and web are reopened by ID inside the elevated delegate so the property
                // write runs with elevated rights; the using blocks dispose both.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite spsElevatedSite = new SPSite(spwWeb.Site.ID))
                    {
                        using (SPWeb spwElevatedWeb = spsElevatedSite.OpenWeb(spwWeb.ID))
                        {
                            // AllowUnsafeUpdates is saved, forced on for the property write, and
                            // restored before the final web Update.
                            bool boolAllowUnsafeUpdatesValue = spwElevatedWeb.AllowUnsafeUpdates;

                            spwElevatedWeb.AllowUnsafeUpdates = true;

                            string strSeedValue = string.Empty;

                            // Check if the seed key exists
                            if (spwElevatedWeb.Properties.ContainsKey(strSeedKey))
                            {
                                strSeedValue = spwElevatedWeb.Properties[strSeedKey];

                                if (!string.IsNullOrEmpty(strSeedValue))
                                {
                                    string[] arrTokensValue = strSeedValue.Split(new char[] { ',' });

                                    // Get next value, make value string, update value and increment next value.

                                    int intNextSeed;
                                    // The value must have at least five comma-separated tokens,
                                    // because positions up to Width are indexed directly.
                                    if (Int32.TryParse(arrTokensValue[SeedInfo.mint_PropBag_NextValue_Pos], out intNextSeed))
                                    {
                                        int intWidth;
                                        if (!Int32.TryParse(arrTokensValue[SeedInfo.mint_PropBag_Width_Pos], out intWidth))
                                        {
                                            intWidth = 0;
                                        }

                                        string strPrefix = arrTokensValue[SeedInfo.mint_PropBag_Prefix_Pos];

                                        if (intWidth > 0)
                                        {
                                            // For example, a stored "Invoices,Web,41,INV-,5" gives
                                            // intNextSeed 41. "D5" formats 42 as "00042", the
                                            // prefix makes "INV-00042", and the value is rewritten
                                            // as "Invoices,Web,42,INV-,5". Numbers longer than the
                                            // width are not cut.
                                            strNextValue = (intNextSeed + 1).ToString("D" + intWidth.ToString());
                                        }
                                        else
                                        {
                                            strNextValue = (intNextSeed + 1).ToString();
                                        }

                                        strNextValue = strPrefix + strNextValue;

                                        // The value is rebuilt from its first five tokens with
                                        // only the number replaced, so any extra tokens are
                                        // dropped.
                                        string strNewSeed = arrTokensValue[SeedInfo.mint_PropBag_SeedName_Pos] + "," +
                                                    arrTokensValue[SeedInfo.mint_PropBag_Scope_Pos] + "," +
                                                    (intNextSeed + 1).ToString() + "," +
                                                    arrTokensValue[SeedInfo.mint_PropBag_Prefix_Pos] + "," +
                                                    arrTokensValue[SeedInfo.mint_PropBag_Width_Pos];

                                        // Properties.Update persists the new number while the
                                        // mutex is still held.
                                        spwElevatedWeb.Properties[strSeedKey] = strNewSeed;
                                        spwElevatedWeb.Properties.Update();
                                    }
                                }
                            }
                            else
                            {
                                // A missing key returns a message and writes nothing.
                                strNextValue = "error, Seed does not exist. Set a valid seed in column properties.";
                            }
                            spwElevatedWeb.AllowUnsafeUpdates = boolAllowUnsafeUpdatesValue;
                            spwElevatedWeb.Update();
                        }
                    }
                });
            }
            finally 
            { 
                // Released in finally, so an exception in the elevated block cannot leave other
                // callers waiting on the mutex.
                objMutex.ReleaseMutex();
                objMutex = null;
            }
            return strNextValue;
        }
        
        /// <summary>
        /// Gets the key prefix for the seeds of the given scope.
        /// The prefix is returned in lower case.
        /// </summary>
        /// <example>talist12345 where 12345 is list id</example>
        public static string GetSeedKeyPrefix(SPScope scope, SPList list, SPWeb listParentWeb)
        {
            // When a list is given, its parent web replaces listParentWeb, so that argument only
            // matters when list is null.
            if (list != null)
            {
                listParentWeb = list.ParentWeb;
            }
            SPSite objParentSite = listParentWeb.Site;
            string strUniqueScopeKeyPrefix = string.Empty;

            switch (scope)
            {
                case SPScope.List:
                    strUniqueScopeKeyPrefix = GetListScopeSeedPrefix(list);
                    break;

                case SPScope.Web:
                    strUniqueScopeKeyPrefix = GetWebScopeSeedPrefix(listParentWeb);
                    break;

                case SPScope.SiteCollection:
                    strUniqueScopeKeyPrefix = GetSiteScopeSeedPrefix(objParentSite);
                    break;
                default:
                    throw new NotSupportedException("Scope " + scope.ToString() + " is not supported.");
            }

            // For example, "TAList" plus a list ID comes out as "talist" plus the ID in lower
            // case. StartsWith in GetSeedsForScopeHelper compares against this lowered text
            // case-sensitively.
            return (strUniqueScopeKeyPrefix.ToLower());
        }

        public static string GetListScopeSeedPrefix(SPList vsplList)
        {
            return "TAList" + vsplList.ID.ToString();
        }

        public static string GetWebScopeSeedPrefix(SPWeb vspwWeb)
        {
            // The parameter is not used, so every web yields the same prefix.
            return "TAWeb";
        }

        public static string GetSiteScopeSeedPrefix(SPSite vspsSite)
        {
            return "TASiteCollection";
        }
    }
}
