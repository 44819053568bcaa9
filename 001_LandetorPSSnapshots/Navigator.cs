/*
 * Builds the URLs of the product's application pages. Item pages sit under the site's layouts
 * folder and get the item id plus a URL-encoded ReturnUrl in the query string. PreviousPageUrl
 * reads that ReturnUrl back to decide where Cancel goes. The New… helpers reuse the item path with
 * Guid.Empty and append the parent's id, so a page opened with an empty id finds its parent in the
 * extra parameter.
 */
using System;
using System.Web;
using System.Web.UI;
using Landetor.PS.Snapshots.Class;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// The addresses of the product's pages; item pages carry the address to return to.
    /// </summary>
    internal static class Navigator
    {
        /// <summary>
        /// The path is under the SharePoint 15 layouts folder and ends with "/", so page names are
        /// appended directly.
        /// </summary>
        private const string mstrLAYOUTS_PATH = "/_layouts/15/Landetor.PS.Snapshots/";
        private const string mstrQUERYSTRING_RETURNURL = "ReturnUrl";

        public static string ConfigConnectionPage(SPSite site)
        {
            return site.Url + mstrLAYOUTS_PATH + "ConfigConnection.aspx";
        }

        public static string ConfigNotLicened(SPSite site)
        {
            // The site argument is not used. The address is always on the first site collection of
            // Central Administration, so it is the same for every site.
            return SPAdministrationWebApplication.Local.Sites[0].Url + "/_admin/Landetor.PS.Snapshots/ProductRegistration.aspx";
        }

        public static string SiteSettingsPath(SPSite site)
        {
            return site.Url + "/_layouts/15/settings.aspx";
        }

        public static string PreviousPageUrl(Page page)
        {
            // ASP.NET has already URL-decoded this value, which undoes the encoding that ItemPath
            // applied.
            string returnUrl = page.Request.QueryString[mstrQUERYSTRING_RETURNURL];

            // Only a path on this server (as the item paths carry) is returned to, never another site
            return returnUrl != null && returnUrl.StartsWith("/") && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\") ? returnUrl : SiteSettingsPath(SPContext.Current.Site);
        }

        public static string ConfigCredentialItemPath(SPSite site, Guid snapshotCredentialUID, string returnUrl)
        {
            return ItemPath(site, "ConfigCredentialItem.aspx", Constants.QUERYSTRING_SNAPSHOTCREDENTIALUID, snapshotCredentialUID, returnUrl);
        }

        public static string ConfigDataSourceItemPath(SPSite site, Guid snapshotDataSourceUID, string returnUrl)
        {
            return ItemPath(site, "ConfigDataSourceItem.aspx", Constants.QUERYSTRING_SNAPSHOTDATASOURCEUID, snapshotDataSourceUID, returnUrl);
        }

        public static string ConfigStorageItemPath(SPSite site, Guid snapshotStorageUID, string returnUrl)
        {
            return ItemPath(site, "ConfigStorageItem.aspx", Constants.QUERYSTRING_SNAPSHOTSTORAGEUID, snapshotStorageUID, returnUrl);
        }

        public static string ConfigScheduleItemPath(SPSite site, Guid snapshotScheduleUID, string returnUrl)
        {
            return ItemPath(site, "ConfigScheduleItem.aspx", Constants.QUERYSTRING_SNAPSHOTSCHEDULEUID, snapshotScheduleUID, returnUrl);
        }

        public static string ConfigTemplatePath(SPSite site, Guid snapshotTemplateUID, string returnUrl)
        {
            return ItemPath(site, "ConfigTemplateItem.aspx", Constants.QUERYSTRING_SNAPSHOTTEMPLATEUID, snapshotTemplateUID, returnUrl);
        }

        public static string ConfigNewDataSetPath(SPSite site, Guid snapshotTemplateUID, string returnUrl)
        {
            // The parent id is appended after ReturnUrl, for example
            // ConfigDataSetItem.aspx?<dataset
            // key>=00000000-0000-0000-0000-000000000000&ReturnUrl=…&<template key>=<template id>.
            return ConfigDataSetPath(site, Guid.Empty, returnUrl) + "&" + Constants.QUERYSTRING_SNAPSHOTTEMPLATEUID + "=" + snapshotTemplateUID;
        }

        public static string ConfigDataSetPath(SPSite site, Guid snapshotDataSetUID, string returnUrl)
        {
            return ItemPath(site, "ConfigDataSetItem.aspx", Constants.QUERYSTRING_SNAPSHOTDATASETUID, snapshotDataSetUID, returnUrl);
        }

        public static string ConfigNewIndexPath(SPSite site, Guid snapshotDataSetUID, string returnUrl)
        {
            // This works the same way as ConfigNewDataSetPath, with the data set as the parent of
            // a new index.
            return ConfigIndexPath(site, Guid.Empty, returnUrl) + "&" + Constants.QUERYSTRING_SNAPSHOTDATASETUID + "=" + snapshotDataSetUID;
        }

        public static string ConfigIndexPath(SPSite site, Guid snapshotIndexUID, string returnUrl)
        {
            return ItemPath(site, "ConfigIndexItem.aspx", Constants.QUERYSTRING_SNAPSHOTINDEXUID, snapshotIndexUID, returnUrl);
        }

        public static string ConfigInstanceItemPath(SPSite site, Guid snapshotInstanceUID, string returnUrl)
        {
            return ItemPath(site, "ConfigInstanceItem.aspx", Constants.QUERYSTRING_SNAPSHOTINSTANCEUID, snapshotInstanceUID, returnUrl);
        }

        private static string ItemPath(SPSite site, string vstrPage, string vstrKey, Guid vguidUID, string vstrReturnUrl)
        {
            // The GUID is written in its default hyphenated form. The return URL is encoded so
            // that its own ? and & stay inside one parameter. A null return URL gives an empty
            // ReturnUrl value.
            return string.Format("{0}{1}{2}?{3}={4}&{5}={6}", site.Url, mstrLAYOUTS_PATH, vstrPage, vstrKey, vguidUID, mstrQUERYSTRING_RETURNURL, HttpUtility.UrlEncode(vstrReturnUrl));
        }
    }
}
