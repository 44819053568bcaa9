// Stand-in for the SharePoint web controls and utilities Project Server Snapshots (001) calls
// (Microsoft.SharePoint.WebControls, Microsoft.SharePoint.Utilities): plain ASP.NET controls underneath.
using System;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public partial class InputFormTextBox
    {
        public bool RichText { get; set; }
        public SPRichTextMode RichTextMode { get; set; }
    }

    public class InputFormRequiredFieldValidator : RequiredFieldValidator { }

    public class InputFormRangeValidator : RangeValidator { }

    public class InputFormCheckBox : CheckBox { }

    /// <summary>A date (and time) typed into a text box, in the format of LocaleId.</summary>
    public class DateTimeControl : TextBox
    {
        public bool DateOnly { get; set; }
        public int LocaleId { get; set; } = 1033;

        public DateTime SelectedDate
        {
            get { return string.IsNullOrEmpty(Text) ? DateTime.Now : DateTime.Parse(Text, CultureInfo.GetCultureInfo(LocaleId)); }
            set { Text = value == DateTime.MinValue ? string.Empty : value.ToString(DateOnly ? "d" : "g", CultureInfo.GetCultureInfo(LocaleId)); }
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>Ends the request with an error page showing the message (and a link).</summary>
        public static void TransferToErrorPage(string message, string linkText, string linkUrl)
        {
            var response = HttpContext.Current.Response;
            response.Clear();
            response.Write("<html><body><h1>Error</h1><p>" + HttpUtility.HtmlEncode(message) + "</p>"
                + (linkUrl == null ? string.Empty : "<a href=\"" + HttpUtility.HtmlAttributeEncode(linkUrl) + "\">" + HttpUtility.HtmlEncode(linkText) + "</a>") + "</body></html>");
            response.End();
        }

        public static void TransferToErrorPage(string message)
        {
            TransferToErrorPage(message, null, null);
        }
    }
}
