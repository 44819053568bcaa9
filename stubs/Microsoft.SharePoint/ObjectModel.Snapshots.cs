// Stand-in for the SharePoint site object model members Project Server Snapshots (001) calls
// (Microsoft.SharePoint): the root web's property bag, the regional settings, the rich text modes, and the
// list and field members of its WPUtility helpers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public enum SPRichTextMode { FullHtml = 1 }

    public class SPRegionalSettings
    {
        public uint LocaleId { get; set; } = 1033;
    }

    public partial class SPContext
    {
        public SPRegionalSettings RegionalSettings { get; } = new SPRegionalSettings();
    }

    public partial class SPWeb
    {
        public Hashtable AllProperties { get; } = new Hashtable();
    }

    public partial class SPListCollection
    {
        public SPList this[int index] { get { lock (mLists) { return mLists[index]; } } }
    }

    public partial class SPFieldCollection
    {
        public SPField this[int index] { get { lock (mFields) { return mFields[index]; } } }
        public SPField GetField(string fieldName) { return this[fieldName]; }
    }

    public partial class SPField
    {
        public bool Hidden { get; set; }
        public bool ShowInDisplayForm { get; set; } = true;
        public bool ShowInEditForm { get; set; } = true;
        public bool ShowInNewForm { get; set; } = true;
        public bool ShowInViewForms { get; set; } = true;
        public bool ShowInListSettings { get; set; } = true;
    }

    /// <summary>A multi-column value as stored: ";#first;#second;#".</summary>
    public class SPFieldMultiColumnValue : List<string>
    {
        public SPFieldMultiColumnValue(string value) : base(value.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries)) { }
    }
}
