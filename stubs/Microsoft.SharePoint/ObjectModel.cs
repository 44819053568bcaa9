// Stand-in for SharePoint's site object model (Microsoft.SharePoint): site collections, webs, lists,
// fields and list items kept in memory in the farm; CAML queries of the <Where><Eq> form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Sites live in the farm's site list, and each site has one root web. A list keeps its items
    /// as dictionaries keyed by internal field name, and Save numbers new rows from the list's own
    /// ID counter. Rows are copied on every read and save, so a list item is a detached snapshot
    /// until its Update. A query's first Where child is matched row by row.
    /// </summary>
    public static class SPBuiltInFieldId
    {
        /// <summary>
        /// Both ids are this stub's own values, not SharePoint's built-in field ids.
        /// </summary>
        public static readonly Guid Title = new Guid("7b1e9a3c-0d52-4c61-a5f4-3f1c2e9d0a11");
        public static readonly Guid ID = new Guid("7b1e9a3c-0d52-4c61-a5f4-3f1c2e9d0a12");
    }

    public enum SPFieldType { Text = 2, Note = 3, DateTime = 4, Counter = 5, Boolean = 8, Number = 9 }

    public enum SPListTemplateType { GenericList = 100 }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // The code runs as the current identity, unlike SharePoint, which runs it under the
            // application pool account.
            secureCode();
        }
    }

    /// <summary>The request's site and web: null outside a web request.</summary>
    public partial class SPContext
    {
        SPContext(SPSite site) { Site = site; }

        public static SPContext Current
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null) return null;
                var context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null) http.Items[typeof(SPContext)] = context = new SPContext(new SPSite(http.Request.Url.ToString()));
                return context;
            }
        }

        public SPSite Site { get; }
        public SPWeb Web { get { return Site.RootWeb; } }
    }

    public partial class SPSite : IDisposable
    {
        internal SPSite(Guid id, string url) { ID = id; Url = url; }

        public SPSite(Guid id) : this(Find(s => s.ID == id, id.ToString())) { }

        public SPSite(string requestUrl) : this(Find(s => Contains(s, requestUrl), requestUrl)) { }

        SPSite(SPSite site)
        {
            ID = site.ID;
            Url = site.Url;
            RootWeb = site.RootWeb;
        }

        static SPSite Find(Func<SPSite, bool> match, string what)
        {
            lock (SPFarm.Local.SiteList)
            {
                return SPFarm.Local.SiteList.Where(match).OrderByDescending(s => s.Url.Length).FirstOrDefault()
                    ?? throw new FileNotFoundException(string.Format("The site {0} could not be found in the Web application.", what));
            }
        }

        static bool Contains(SPSite site, string requestUrl)
        {
            var siteUri = new Uri(site.Url + "/");
            var uri = new Uri(requestUrl);
            return uri.Port == siteUri.Port && string.Equals(uri.Host, siteUri.Host, StringComparison.OrdinalIgnoreCase)
                && (uri.AbsolutePath + "/").StartsWith(siteUri.AbsolutePath, StringComparison.OrdinalIgnoreCase);
        }

        public Guid ID { get; }
        public string Url { get; }
        public SPWeb RootWeb { get; internal set; }

        /// <summary>
        /// This always gives the root web object itself, unlike SharePoint, which opens the web at
        /// the url the site was opened with.
        /// </summary>
        public SPWeb OpenWeb() { return RootWeb; }

        public void Dispose() { }
    }

    public partial class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string title)
        {
            Site = site;
            Title = title;
            Lists = new SPListCollection(this);
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        public SPSite Site { get; }
        public string Url { get { return Site.Url; } }
        public SPListCollection Lists { get; }
        public bool AllowUnsafeUpdates { get; set; }

        public void Update() { }
        public void Dispose() { }
    }

    public partial class SPListCollection : IEnumerable<SPList>
    {
        readonly List<SPList> mLists = new List<SPList>();

        internal SPListCollection(SPWeb web) { Web = web; }

        public SPWeb Web { get; }
        public int Count { get { return mLists.Count; } }

        public SPList this[string title]
        {
            get { return TryGetList(title) ?? throw new ArgumentException(string.Format("List '{0}' does not exist at site with URL '{1}'.", title, Web.Url)); }
        }

        public SPList this[Guid id]
        {
            get { lock (mLists) { return mLists.FirstOrDefault(l => l.ID == id) ?? throw new SPException("List does not exist."); } }
        }

        public SPList TryGetList(string title)
        {
            lock (mLists) { return mLists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)); }
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null) throw new SPException(string.Format("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title."));
            // The description and template type are ignored here, and every list starts with only
            // the Title and ID fields.
            var list = new SPList(Web, title);
            lock (mLists) { mLists.Add(list); }
            return list.ID;
        }

        internal void Remove(SPList list)
        {
            lock (mLists) { mLists.Remove(list); }
        }

        public IEnumerator<SPList> GetEnumerator() { lock (mLists) { return mLists.ToList().GetEnumerator(); } }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public partial class SPList
    {
        internal readonly List<Dictionary<string, object>> mRows = new List<Dictionary<string, object>>();
        int mLastID;

        internal SPList(SPWeb web, string title)
        {
            ParentWeb = web;
            Title = title;
            Fields = new SPFieldCollection(this);
            Fields.AddBuiltIn(new SPField(Fields, "Title") { Id = SPBuiltInFieldId.Title, Type = SPFieldType.Text });
            Fields.AddBuiltIn(new SPField(Fields, "ID") { Id = SPBuiltInFieldId.ID, Type = SPFieldType.Counter });
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        public bool Hidden { get; set; }
        public bool EnableVersioning { get; set; }
        public SPWeb ParentWeb { get; }
        public SPFieldCollection Fields { get; }

        public SPListItemCollection Items { get { return GetItems(new SPQuery()); } }

        public SPListItem AddItem() { return new SPListItem(this, new Dictionary<string, object>()); }

        public SPListItem GetItemById(int id)
        {
            lock (mRows)
            {
                var row = mRows.FirstOrDefault(r => (int)r["ID"] == id) ?? throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
                return new SPListItem(this, new Dictionary<string, object>(row));
            }
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            var where = query.Where;
            lock (mRows)
            {
                return new SPListItemCollection(mRows.Where(r => where == null || Matches(r, where))
                    .Select(r => new SPListItem(this, new Dictionary<string, object>(r))).ToList());
            }
        }

        bool Matches(Dictionary<string, object> row, XElement condition)
        {
            // Only an Eq condition is supported, unlike SharePoint's CAML, which also has Neq, Lt,
            // And, Or and more. GetItems likewise ignores OrderBy, RowLimit and ViewFields.
            if (condition.Name.LocalName != "Eq") throw new NotSupportedException("CAML " + condition.Name.LocalName);
            var field = Fields.GetFieldByInternalName((string)condition.Element("FieldRef").Attribute("Name"));
            var value = condition.Element("Value");
            object stored;
            if (!row.TryGetValue(field.InternalName, out stored) || stored == null) return false;
            if (stored is bool) return (bool)stored == (value.Value == "1" || string.Equals(value.Value, "true", StringComparison.OrdinalIgnoreCase));
            switch ((string)value.Attribute("Type"))
            {
                case "Integer":
                case "Number":
                case "Counter":
                    return Convert.ToDecimal(stored, CultureInfo.InvariantCulture) == decimal.Parse(value.Value, CultureInfo.InvariantCulture);
                default:
                    return string.Equals(Convert.ToString(stored, CultureInfo.InvariantCulture), value.Value, StringComparison.OrdinalIgnoreCase);
            }
        }

        internal void Save(SPListItem item)
        {
            lock (mRows)
            {
                if (item.ID == 0)
                {
                    item.Values["ID"] = ++mLastID;
                    mRows.Add(new Dictionary<string, object>(item.Values));
                }
                else
                {
                    var index = mRows.FindIndex(r => (int)r["ID"] == item.ID);
                    if (index < 0) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
                    mRows[index] = new Dictionary<string, object>(item.Values);
                }
            }
        }

        /// <summary>
        /// This does nothing, unlike SharePoint, which saves the list's changed properties; here
        /// those properties already sit on the shared list object.
        /// </summary>
        public void Update() { }

        public void Delete() { ParentWeb.Lists.Remove(this); }
    }

    public partial class SPField
    {
        public SPField(SPFieldCollection fields, string fieldName)
        {
            Fields = fields;
            InternalName = Title = fieldName;
            Id = Guid.NewGuid();
            Type = SPFieldType.Text;
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName) : this(fields, displayName)
        {
            TypeAsString = typeName;
        }

        internal SPFieldCollection Fields { get; }
        public Guid Id { get; internal set; }
        public string InternalName { get; internal set; }
        public string Title { get; set; }
        public SPFieldType Type { get; set; }
        string mTypeAsString;
        public string TypeAsString { get { return mTypeAsString ?? Type.ToString(); } internal set { mTypeAsString = value; } }
        public bool Required { get; set; }
        public SPList ParentList { get { return Fields.List; } }

        public virtual void Update() { }
    }

    public partial class SPFieldCollection : IEnumerable<SPField>
    {
        readonly List<SPField> mFields = new List<SPField>();

        internal SPFieldCollection(SPList list) { List = list; }

        public SPList List { get; }
        public int Count { get { return mFields.Count; } }

        internal void AddBuiltIn(SPField field) { mFields.Add(field); }

        public bool ContainsField(string fieldName) { return TryGet(fieldName) != null; }

        public string Add(string displayName, SPFieldType type, bool required)
        {
            // The internal name is the display name as given, unlike SharePoint, which encodes
            // characters such as spaces (as _x0020_).
            var field = new SPField(this, displayName) { Type = type, Required = required };
            lock (mFields) { mFields.Add(field); }
            return field.InternalName;
        }

        SPField TryGet(string name)
        {
            lock (mFields)
            {
                return mFields.FirstOrDefault(f => f.InternalName == name) ?? mFields.FirstOrDefault(f => f.Title == name);
            }
        }

        public SPField this[string displayName]
        {
            get { return TryGet(displayName) ?? throw new ArgumentException(string.Format("Value does not fall within the expected range. Field '{0}' does not exist.", displayName)); }
        }

        public SPField this[Guid id]
        {
            get { lock (mFields) { return mFields.FirstOrDefault(f => f.Id == id) ?? throw new ArgumentException("Value does not fall within the expected range."); } }
        }

        public SPField GetFieldByInternalName(string internalName) { return this[internalName]; }

        public IEnumerator<SPField> GetEnumerator() { lock (mFields) { return mFields.ToList().GetEnumerator(); } }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPListItem
    {
        internal SPListItem(SPList list, Dictionary<string, object> values)
        {
            ParentList = list;
            Values = values;
        }

        internal Dictionary<string, object> Values { get; }
        public SPList ParentList { get; }
        public int ID { get { object id; return Values.TryGetValue("ID", out id) ? (int)id : 0; } }
        public string Title { get { return Convert.ToString(this["Title"]); } }

        public object this[string fieldName]
        {
            get { object value; return Values.TryGetValue(ParentList.Fields[fieldName].InternalName, out value) ? value : null; }
            set { Values[ParentList.Fields[fieldName].InternalName] = value; }
        }

        public object this[Guid fieldId]
        {
            get { object value; return Values.TryGetValue(ParentList.Fields[fieldId].InternalName, out value) ? value : null; }
            set { Values[ParentList.Fields[fieldId].InternalName] = value; }
        }

        /// <summary>
        /// Only a new item raises events, through Add; saving an existing item raises no
        /// ItemUpdating or ItemUpdated, unlike SharePoint.
        /// </summary>
        public virtual void Update() { if (ID == 0) ParentList.Add(this); else ParentList.Save(this); }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly List<SPListItem> mItems;

        internal SPListItemCollection(List<SPListItem> items) { mItems = items; }

        public int Count { get { return mItems.Count; } }
        public SPListItem this[int index] { get { return mItems[index]; } }
        public IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }
    }

    public class SPQuery
    {
        public string ViewXml { get; set; }
        public string Query { get; set; }
        public string ViewAttributes { get; set; }

        internal XElement Where
        {
            get
            {
                var xml = !string.IsNullOrEmpty(ViewXml) ? ViewXml : (!string.IsNullOrEmpty(Query) ? "<View><Query>" + Query + "</Query></View>" : null);
                return xml == null ? null : XElement.Parse(xml).Descendants("Where").FirstOrDefault()?.Elements().FirstOrDefault();
            }
        }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    /// <summary>
    /// This class has no members, unlike SharePoint's, which gives the feature and its definition.
    /// </summary>
    public class SPFeatureReceiverProperties { }
}
