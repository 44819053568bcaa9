// Stand-in for SharePoint's ButtonSection (Microsoft.SharePoint.WebControls): pages turn its standard Cancel
// button off in their Load, after the section has built itself, so the button follows the setting at PreRender.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public partial class ButtonSection
    {
        protected override void OnPreRender(EventArgs e)
        {
            if (!ShowStandardCancelButton) ((LiteralControl)Controls[Controls.Count - 1]).Text = "</div>";
            base.OnPreRender(e);
        }
    }
}
