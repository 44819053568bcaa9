// Stand-in for the SharePoint web controls and utilities Project Server Snapshots (001) calls
// (Microsoft.SharePoint.WebControls, Microsoft.SharePoint.Utilities): plain ASP.NET controls underneath.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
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

    /// <summary>A date typed into a text box in the format of LocaleId (the input its validators check) and, unless DateOnly,
    /// its time of day chosen from an hour and a minute list beside it.</summary>
    public class DateTimeControl : TextBox
    {
        public bool DateOnly { get; set; }
        public int LocaleId { get; set; } = 1033;

        TimeSpan TimeOfDay
        {
            get { return ViewState["TimeOfDay"] == null ? TimeSpan.Zero : (TimeSpan)ViewState["TimeOfDay"]; }
            set { ViewState["TimeOfDay"] = value; }
        }

        public DateTime SelectedDate
        {
            get { return string.IsNullOrEmpty(Text) ? DateTime.Now : DateTime.Parse(Text, CultureInfo.GetCultureInfo(LocaleId)).Date + TimeOfDay; }
            set
            {
                Text = value == DateTime.MinValue ? string.Empty : value.ToString("d", CultureInfo.GetCultureInfo(LocaleId));
                if (!DateOnly)
                {
                    TimeOfDay = value.TimeOfDay;
                }
            }
        }

        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (!DateOnly)
            {
                TimeOfDay = new TimeSpan(Convert.ToInt32(postCollection[UniqueID + "Hours"]), Convert.ToInt32(postCollection[UniqueID + "Minutes"]), 0);
            }
            return base.LoadPostData(postDataKey, postCollection);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!DateOnly)
            {
                RenderList(writer, "Hours", 24, TimeOfDay.Hours);
                RenderList(writer, "Minutes", 60, TimeOfDay.Minutes);
            }
        }

        void RenderList(HtmlTextWriter writer, string name, int count, int selected)
        {
            writer.Write("<select name=\"" + UniqueID + name + "\"" + (IsEnabled ? string.Empty : " disabled=\"disabled\"") + ">");
            for (int i = 0; i < count; i++)
            {
                writer.Write("<option value=\"" + i + "\"" + (i == selected ? " selected=\"selected\"" : string.Empty) + ">" + i.ToString("00") + "</option>");
            }
            writer.Write("</select>");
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
            // SharePoint shows its own error page here, while this stub writes a bare page with
            // the encoded message and optional link itself and then ends the response.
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
