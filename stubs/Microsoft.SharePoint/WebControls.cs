// Stand-in for SharePoint's page base classes and web controls (Microsoft.SharePoint.WebControls,
// Microsoft.SharePoint.WebPartPages, Microsoft.SharePoint.Utilities): plain ASP.NET controls underneath.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>Base of the pages under _layouts and _admin.</summary>
    public class LayoutsPageBase : Page { }

    /// <summary>A literal whose text is HTML-encoded.</summary>
    public class EncodedLiteral : Literal
    {
        public EncodedLiteral() { Mode = LiteralMode.Encode; }
    }

    public partial class InputFormTextBox : TextBox { }

    public partial class SPGridView : GridView { }

    /// <summary>The sections of SharePoint's input forms (InputFormSection.ascx, InputFormControl.ascx, ButtonSection.ascx):
    /// each renders its title and its templates, whose controls are the page's own (TemplateInstance.Single).</summary>
    [ParseChildren(true)]
    public abstract class InputFormTemplatedControl : UserControl
    {
        protected void Add(string html, params ITemplate[] templates)
        {
            Controls.Add(new LiteralControl(html));
            foreach (var template in templates) template?.InstantiateIn(this);
        }
    }

    public class InputFormSection : InputFormTemplatedControl
    {
        public string Title { get; set; }
        public string Description { get; set; }
        [TemplateInstance(TemplateInstance.Single), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate Template_Description { get; set; }
        [TemplateInstance(TemplateInstance.Single), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate Template_InputFormControls { get; set; }

        protected override void OnInit(EventArgs e)
        {
            Add("<h3>" + HttpUtility.HtmlEncode(Title) + "</h3><p>" + HttpUtility.HtmlEncode(Description), Template_Description);
            Add("</p>", Template_InputFormControls);
            base.OnInit(e);
        }
    }

    public class InputFormControl : InputFormTemplatedControl
    {
        public string LabelText { get; set; }
        [TemplateInstance(TemplateInstance.Single), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate Template_Control { get; set; }

        protected override void OnInit(EventArgs e)
        {
            Add("<div>" + HttpUtility.HtmlEncode(LabelText) + " ", Template_Control);
            Add("</div>");
            base.OnInit(e);
        }
    }

    public class ButtonSection : InputFormTemplatedControl
    {
        public bool ShowStandardCancelButton { get; set; } = true;
        [TemplateInstance(TemplateInstance.Single), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate Template_Buttons { get; set; }

        protected override void OnInit(EventArgs e)
        {
            Add("<div>", Template_Buttons);
            base.OnInit(e);
        }

        /// <summary>The standard Cancel button as the page has set it by now (pages turn it off in their Load).</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write(ShowStandardCancelButton ? "<input type=\"button\" value=\"Cancel\" onclick=\"history.back()\" /></div>" : "</div>");
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPartPage : Page { }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }
        public static string HtmlDecode(string value) { return HttpUtility.HtmlDecode(value); }
        public static string EcmaScriptStringLiteralEncode(string value) { return HttpUtility.JavaScriptStringEncode(value); }
    }
}

namespace Microsoft.SharePoint.Security
{
    /// <summary>Code access security is not enforced here: the attribute only marks the member.</summary>
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class SharePointPermissionAttribute : System.Attribute
    {
        public SharePointPermissionAttribute(System.Security.Permissions.SecurityAction action) { }
        public bool ObjectModel { get; set; }
    }
}
