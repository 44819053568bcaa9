/*
 * Edits a counter column's settings in the SharePoint column editor. On initialization it writes
 * the current site, web, list and field identifiers into hidden fields rendered with the page. On
 * the first request it fills the scope list and preselects the field's saved scope, seed and
 * editability, then lets query-string values override them. On save it copies the checkbox, the
 * selected scope and a posted "ddlSeed" form value onto the field, so the seed choice travels
 * through a posted form value rather than a server control.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Web;

namespace Landetor.SPF.Fields.Counter.CONTROLTEMPLATES
{
    public partial class CounterFieldEditorControl : System.Web.UI.UserControl, IFieldEditor
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returning true places this editor in a section of its own on the column settings page.
        /// </summary>
        bool IFieldEditor.DisplayAsNewSection
        {
            get { return true; }
        }

        void IFieldEditor.InitializeWithField(SPField field)
        {
            this.EnsureChildControls();

            hdnSiteUrl.Value = SPContext.Current.Site.Url;
            hdnWebUrl.Value = SPContext.Current.Web.Url;
            hdnSiteGuid.Value = SPContext.Current.Site.ID.ToString();
            hdnWebGuid.Value = SPContext.Current.Web.ID.ToString();

            // List scope is offered only when the editor runs inside a list; otherwise hdnListGuid
            // stays unset and the scope list holds only Web and SiteCollection.
            bool blnIsInListContext = (SPContext.Current.List != null);
            if (blnIsInListContext)
            {
                hdnListGuid.Value = SPContext.Current.List.ID.ToString();
            }

            // Set the field name
            hdnFieldName.Value = Request.QueryString["Field"];

            // Controls are filled only on the first request, so postbacks keep the user's own
            // choices instead of resetting them to the field's stored values.
            if (!this.Page.IsPostBack)
            {
                TAFieldCounter objCounterField = field as TAFieldCounter;

                List<string> objItemSource = null;
                if (blnIsInListContext)
                {
                    objItemSource = new List<string>() { SPScope.List.ToString(), SPScope.Web.ToString(), SPScope.SiteCollection.ToString() };
                }
                else
                {
                    objItemSource = new List<string>() { SPScope.Web.ToString(), SPScope.SiteCollection.ToString() };
                }
                ddlScope.DataSource = objItemSource;
                ddlScope.DataBind();

                // Null when the field is null or is not a TAFieldCounter, in which case the bound
                // list's first entry and the checkbox's default remain.
                if (objCounterField != null)
                {
                    // Select the correct scope
                    ddlScope.SelectedValue = objCounterField.GetSeedScope().ToString();

                    // Select the correct seed
                    hdnSeedName.Value = objCounterField.SeedName;

                    chkUserEditable.Checked = objCounterField.UserEditable;
                }

                // Apply values passed in the query string
                if (Request.QueryString["UserEditable"] == "true")
                {
                    // Only the exact strings "true" and "false" change the checkbox; any other
                    // value keeps what the field supplied.
                    chkUserEditable.Checked = true;
                }
                else if (Request.QueryString["UserEditable"] == "false")
                {
                    chkUserEditable.Checked = false;
                }


                // Query-string scope and seed are applied last, so they win over stored values;
                // for example, ?SelectedScope=Web selects Web even if the field was saved with
                // List scope.
                if (!string.IsNullOrEmpty(Request.QueryString["SelectedScope"]))
                {
                    ddlScope.SelectedValue = Request.QueryString["SelectedScope"];
                }

                if (!string.IsNullOrEmpty(Request.QueryString["SelectedSeed"]))
                {
                    hdnSeedName.Value = Request.QueryString["SelectedSeed"];
                }
            }
        }

        /// <summary>
        /// The seed name comes from the raw posted form key "ddlSeed", so the page must post an
        /// input with exactly that name. Every value is set on the field object passed in.
        /// </summary>
        void IFieldEditor.OnSaveChange(SPField field, bool isNewField)
        {
            this.EnsureChildControls();

            (field as TAFieldCounter).IsNew = isNewField;
            (field as TAFieldCounter).UserEditable = this.chkUserEditable.Checked;
            (field as TAFieldCounter).SeedName = Request.Form["ddlSeed"];
            (field as TAFieldCounter).SeedScope = this.ddlScope.SelectedValue;
            field.ShowInVersionHistory = false;
        }
    }
}
