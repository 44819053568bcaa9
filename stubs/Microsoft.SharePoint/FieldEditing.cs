// Stand-in for the SharePoint web controls and utilities of field editing pages (Microsoft.SharePoint.WebControls,
// Microsoft.SharePoint.Utilities): the field editor interface, SPGridView's rows, the long operation page, SPEncode,
// and the request's list (SPContext.List, from the query string's List).
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint
{
    public partial class SPContext
    {
        public SPList List
        {
            get
            {
                var list = HttpContext.Current.Request.QueryString["List"];
                return string.IsNullOrEmpty(list) ? null : Web.Lists[new Guid(list)];
            }
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>The field type's editor control on the new/edit column pages.</summary>
    public interface IFieldEditor
    {
        bool DisplayAsNewSection { get; }
        void InitializeWithField(SPField field);
        void OnSaveChange(SPField field, bool isNewField);
    }

    public partial class SPGridView
    {
        protected override GridViewRow CreateRow(int rowIndex, int dataSourceIndex, DataControlRowType rowType, DataControlRowState rowState)
        {
            return new SPGridViewRow(rowIndex, dataSourceIndex, rowType, rowState);
        }
    }

    public sealed class SPGridViewRow : GridViewRow
    {
        public SPGridViewRow(int rowIndex, int dataItemIndex, DataControlRowType rowType, DataControlRowState rowState)
            : base(rowIndex, dataItemIndex, rowType, rowState) { }
    }

    /// <summary>The "working on it" page of a long operation: End() sends the browser on to the url.</summary>
    public class SPLongOperation : IDisposable
    {
        readonly Page mPage;

        public SPLongOperation(Page page) { mPage = page; }

        public string LeadingHTML { get; set; }
        public string TrailingHTML { get; set; }

        public void Begin() { }
        public void End(string strRedirectPage) { mPage.Response.Redirect(strRedirectPage, false); }
        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        public static string UrlEncode(string urlToEncode) { return HttpUtility.UrlEncode(urlToEncode); }
        public static string UrlDecodeAsUrl(string urlToDecode) { return HttpUtility.UrlDecode(urlToDecode); }
        public static string HtmlDecode(string htmlToDecode) { return HttpUtility.HtmlDecode(htmlToDecode); }
    }
}
