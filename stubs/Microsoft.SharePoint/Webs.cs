// Stand-in for SharePoint's webs of a site collection and their property bags (Microsoft.SharePoint):
// SPSite.AllWebs / OpenWeb(Guid), SPWeb.Properties; a site collection's webs are its root web.
using System;
using System.Collections.Specialized;
using System.Linq;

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

    public partial class SPWeb
    {
        public SPPropertyBag Properties { get; } = new SPPropertyBag();
    }

    public partial class SPSite
    {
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
