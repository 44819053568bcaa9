// Stand-in for SharePoint's page base classes and web controls (Microsoft.SharePoint.WebControls,
// Microsoft.SharePoint.WebPartPages, Microsoft.SharePoint.Utilities): plain ASP.NET controls underneath.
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

    public class InputFormTextBox : TextBox { }

    public class SPGridView : GridView { }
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
