// Stand-in for SharePoint's webs of a site collection and their property bags (Microsoft.SharePoint):
// SPSite.AllWebs / OpenWeb(Guid), SPWeb.Properties; a site collection's webs are its root web.
// Rights on a web: the site collection's owner, the account that provisioned it (the host's signed-in user), has every
// right; no other user has any.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    /// <summary>A web's property bag: keys are case-insensitive and come back lowercase; Update() drops the keys set to null.</summary>
    public class SPPropertyBag : StringDictionary
    {
        public void Update()
        {
            foreach (var key in Keys.Cast<string>().Where(k => this[k] == null).ToList()) Remove(key);
        }
    }

    /// <summary>Rights on a web (the ones the parts check).</summary>
    [Flags]
    public enum SPBasePermissions : ulong { ManageLists = 0x800, ViewPages = 0x20000 }

    public class SPUser
    {
        internal SPUser(string login) { LoginName = login; }

        public string LoginName { get; }
    }

    public partial class SPWeb
    {
        public SPPropertyBag Properties { get; } = new SPPropertyBag();

        /// <summary>The request's signed-in user.</summary>
        public SPUser CurrentUser { get { return new SPUser(HttpContext.Current.User.Identity.Name); } }

        /// <summary>
        /// Ignores permissionMask and only compares logins, unlike SharePoint, which checks the
        /// requested rights against the user's roles.
        /// </summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return string.Equals(login, Site.Owner.LoginName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public partial class SPSite
    {
        public SPUser Owner { get; } = new SPUser(Environment.UserDomainName + "\\" + Environment.UserName);

        public SPWebCollection AllWebs { get { return new SPWebCollection(RootWeb); } }

        public SPWeb OpenWeb(Guid gWebId) { return AllWebs[gWebId]; }
    }

    public class SPWebCollection
    {
        readonly SPWeb mRootWeb;

        internal SPWebCollection(SPWeb rootWeb) { mRootWeb = rootWeb; }

        public SPWeb this[Guid id]
        {
            get
            {
                if (mRootWeb.ID != id)
                {
                    throw new System.IO.FileNotFoundException("There is no Web named \"" + id + "\".");
                }
                return mRootWeb;
            }
        }
    }
}
