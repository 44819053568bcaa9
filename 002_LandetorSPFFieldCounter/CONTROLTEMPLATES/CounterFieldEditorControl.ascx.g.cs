namespace Landetor.SPF.Fields.Counter.CONTROLTEMPLATES
{
    public partial class CounterFieldEditorControl
    {
        protected global::System.Web.UI.WebControls.CheckBox chkUserEditable;

        protected global::System.Web.UI.WebControls.DropDownList ddlScope;

        protected global::System.Web.UI.WebControls.HiddenField hdnSiteUrl;

        protected global::System.Web.UI.WebControls.HiddenField hdnWebUrl;

        protected global::System.Web.UI.WebControls.HiddenField hdnSiteGuid;

        protected global::System.Web.UI.WebControls.HiddenField hdnWebGuid;

        protected global::System.Web.UI.WebControls.HiddenField hdnListGuid;

        protected global::System.Web.UI.WebControls.HiddenField hdnFieldName;

        protected global::System.Web.UI.WebControls.HiddenField hdnSeedName;
    }
}
