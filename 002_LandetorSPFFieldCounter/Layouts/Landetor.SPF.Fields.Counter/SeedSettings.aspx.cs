/*
 * Lets a user list, add, edit and delete counter seeds kept as comma-separated entries in
 * SharePoint web property bags. List and web scoped seeds sit on the list's parent web, and site
 * collection seeds sit on the root web. The rows live in a DataTable that GridSeedsData stores as
 * XML in view state, so each postback edits that copy, and OnPreRender binds it to the grid. The
 * hdnGridMode text switches the grid between editing (empty) and browsing ("Safe"), which decides
 * which row buttons and add controls show. Deletes write to the property bag at once, while Save
 * writes every remaining row under a shared mutex and then returns to the field page named by the
 * query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using System.IO;
using System.Xml;
using Landetor.SPF.Fields.Utilities;

namespace Landetor.SPF.Fields.Counter.Layouts.Landetor.SPF.Fields.Counter
{
    public partial class SeedSettings : LayoutsPageBase
    {
        #region Constants and Variables

        /// <summary>
        /// Column name in data table Counter Seeds.
        /// </summary>
        private const string mstr_TblColName_SeedName = "SeedName";
        /// <summary>
        /// Column name in data table Counter Seeds.
        /// </summary>
        private const string mstr_TblColName_Scope = "Scope";
        /// <summary>
        /// Column name in data table Counter Seeds.
        /// </summary>
        private const string mstr_TblColName_NextValue = "NextValue";
        /// <summary>
        /// Column name in data table Counter Seeds.
        /// </summary>
        private const string mstr_TblColName_Prefix = "Prefix";
        /// <summary>
        /// Column name in data table Counter Seeds.
        /// </summary>
        private const string mstr_TblColName_Width = "Width";
        /// <summary>
        /// Column name in data table Counter Seeds.
        /// </summary>
        private const string mstr_TblColName_Validated = "Validated";

        /// <summary>
        /// Position of the Seed Name property in the Property Bag.
        /// </summary>
        private const int mint_PropBag_SeedName_Pos = 0;

        /// <summary>
        /// Position of the Scope property in the Property Bag.
        /// </summary>
        private const int mint_PropBag_Scope_Pos = 1;

        /// <summary>
        /// Position of the Next Value property in the Property Bag.
        /// </summary>
        private const int mint_PropBag_NextValue_Pos = 2;

        /// <summary>
        /// Position of the Prefix property in the Property Bag.
        /// </summary>
        private const int mint_PropBag_Prefix_Pos = 3;

        /// <summary>
        /// Position of the Width property in the Property Bag.
        /// </summary>
        private const int mint_PropBag_Width_Pos = 4;

        /// <summary>
        /// Position of the Validated property in the Property Bag.
        /// </summary>
        private const int mint_PropBag_Validated_Pos = 5;

        /// <summary>
        /// Counter Seeds data table.
        /// </summary>
        private System.Data.DataTable mobjCounterSeeds;

        /// <summary>
        /// View state key for the grid data.
        /// </summary>
        private const string mstrGRID_SEEDS_DATA_KEY = "CounterSeeds";

        protected System.Web.UI.UserControl secButtonSection;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnCancel;
        /// <summary>
        /// InitializeGrid fixes the column order: 0 edit/update, 1 cancel, 2 name, 3 scope, 4 next
        /// value, 5 prefix, 6 width, 7 delete. The handlers below index cells and columns by these
        /// positions, so inserting a column shifts them all.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.SPGridView spgSeedsList;
        protected System.Web.UI.WebControls.ImageButton btnAddItem;
        protected System.Web.UI.WebControls.LinkButton lnkAddNew;
        /// <summary>
        /// Used as a mode flag rather than as input. Empty text means a row is being edited or
        /// added, and "Safe" means no edit is in progress. OnPreRender, InitializeGrid and
        /// RowDataBound read it to decide which buttons show.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox hdnGridMode;
        protected System.Web.UI.WebControls.Label lblValidationError;

        #endregion

        #region Properties

        /// <summary>
        /// Get Counter Seeds data from view state.
        /// The view state is used so that we can maintain state of the control even when the postbacks happen.
        /// </summary>
        public System.Data.DataTable GridSeedsData
        {
            // Loads lazily once per request: from the view-state XML when present, otherwise from
            // the property bags. If the XML cannot be parsed, StringToDataTable returns null and
            // so does this getter.
            get
            {
                if (mobjCounterSeeds == null)
                {
                    if (this.ViewState[mstrGRID_SEEDS_DATA_KEY] != null && !string.IsNullOrEmpty(this.ViewState[mstrGRID_SEEDS_DATA_KEY].ToString()))
                    {
                        mobjCounterSeeds = this.StringToDataTable(this.ViewState[mstrGRID_SEEDS_DATA_KEY].ToString());
                    }
                    else
                    {
                        // No view-state copy yet: an empty six-column table is filled from the
                        // parent web and root web property bags.
                        System.Data.DataTable objTempSeedsTableHolder = this.CreateSeedsDataTable();

                        GetCounters(objTempSeedsTableHolder);

                        // Going through the setter stores the table both in the field and in view
                        // state, so later postbacks take the branch above.
                        this.GridSeedsData = objTempSeedsTableHolder;
                    }
                }

                return mobjCounterSeeds;
            }

            set
            {
                this.mobjCounterSeeds = value;

                // The whole table, schema included, is written to view state on each assignment.
                // Changing rows in place is not persisted until the property is assigned again,
                // which is why the handlers end with GridSeedsData = GridSeedsData.
                this.ViewState[mstrGRID_SEEDS_DATA_KEY] = this.DataTableToString(mobjCounterSeeds);
            }
        }

        #endregion

        #region Event Handling Methods

        protected override void OnLoad(EventArgs e)
        {
            // The self-assignment forces the lazy load and rewrites view state, so
            // mobjCounterSeeds is set before any event handler or btnSave_Click reads it.
            this.GridSeedsData = this.GridSeedsData;

            // Columns are built only on the first request. InitializeGrid enables the grid's view
            // state so that the added columns are restored on postbacks.
            if (!this.IsPostBack)
            {
                //Initialize grid columns and event handler methods.
                InitializeGrid();

                //Bind data to grid columns.
                DataBindGridColumns();

                GetCounters(CreateSeedsDataTable());
            }

            base.OnLoad(e);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //Attach Grid Event Handler Methods here.
            AttachGridEventHandlers();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //Must do this in OnPreRender so that previous state can be restored before
            //Controls are populated and showing in the Grid.
            this.EnsureChildControls();

            // The add link and image are hidden while a row is in edit or add mode.
            if (string.IsNullOrEmpty(hdnGridMode.Text))
            {
                btnAddItem.Visible = false;
                lnkAddNew.Visible = false;
            }
            else
            {
                btnAddItem.Visible = true;
                lnkAddNew.Visible = true;
            }

            // Binding runs on every request after the event handlers have changed the table and
            // EditIndex, so the grid shows their result.
            this.spgSeedsList.DataSource = this.GridSeedsData;
            this.spgSeedsList.DataBind();
        }

        /// <summary>
        /// Attach Event handler methods here.
        /// </summary>
        private void AttachGridEventHandlers()
        {
            // Attached in OnInit on every request so that postback events from the grid and the
            // add controls reach their handlers.
            spgSeedsList.RowEditing += new GridViewEditEventHandler(spgSeedsList_RowEditing);
            spgSeedsList.RowDeleted += new GridViewDeletedEventHandler(spgSeedsList_RowDeleted);
            spgSeedsList.RowDeleting += new GridViewDeleteEventHandler(spgSeedsList_RowDeleting);
            spgSeedsList.RowCancelingEdit += new GridViewCancelEditEventHandler(spgSeedsList_RowCancelingEdit);
            spgSeedsList.RowUpdated += new GridViewUpdatedEventHandler(spgSeedsList_RowUpdated);
            spgSeedsList.RowUpdating += new GridViewUpdateEventHandler(spgSeedsList_RowUpdating);
            // RowDataBound decides, row by row, which command buttons are visible.
            spgSeedsList.RowDataBound += new GridViewRowEventHandler(spgSeedsList_RowDataBound);

            lnkAddNew.Click += new EventHandler(lnkAddNew_Click);
            btnAddItem.Click += new ImageClickEventHandler(btnAddItem_Click);
        }

        #endregion

        #region Grid Helper Methods

        private void InitializeGrid()
        {
            spgSeedsList.EnableViewState = true;

            // Column 0 shows Edit on browse rows and Update on the edited row. Its own cancel
            // button is off because column 1 supplies cancelling.
            CommandField cmdFieldEdit = new CommandField();
            cmdFieldEdit.HeaderText = "";
            cmdFieldEdit.ButtonType = ButtonType.Image;
            cmdFieldEdit.UpdateImageUrl = "/_layouts/images/saveitem.gif";
            cmdFieldEdit.EditImageUrl = "/_layouts/images/edititem.gif";
            cmdFieldEdit.ItemStyle.Width = 20;
            cmdFieldEdit.ShowEditButton = true;
            cmdFieldEdit.ShowInsertButton = false;
            cmdFieldEdit.ShowCancelButton = false;
            cmdFieldEdit.ShowDeleteButton = false;
            cmdFieldEdit.CausesValidation = false;
            cmdFieldEdit.ItemStyle.Wrap = false;
            this.spgSeedsList.Columns.Add(cmdFieldEdit);

            ButtonField btnField = new ButtonField();
            btnField.HeaderText = "";
            btnField.ButtonType = ButtonType.Image;
            btnField.ImageUrl = "/_layouts/15/images/Landetor.SPF.Fields.Counter/Cancel16.gif";
            btnField.ItemStyle.Width = 20;
            // The command name Cancel makes the grid raise RowCancelingEdit when this image is
            // clicked.
            btnField.CommandName = "Cancel";
            btnField.CausesValidation = false;
            this.spgSeedsList.Columns.Add(btnField);

            // Seed Name (index 2) and Scope (index 3) are the two columns SetGridColumnsReadOnly
            // locks, and together with the list and web they form the property-bag key.
            this.spgSeedsList.Columns.Add(this.CreateDataBoundField("Seed Name", mstr_TblColName_SeedName, false, 300));
            // Scope uses the DropDownField from the utility namespace, and DataBindGridColumns
            // fills its choices.
            this.spgSeedsList.Columns.Add(this.CreateDropDownField(mstr_TblColName_Scope, mstr_TblColName_Scope, 250));
            this.spgSeedsList.Columns.Add(this.CreateDataBoundField("Next Value", mstr_TblColName_NextValue, false, 250));
            this.spgSeedsList.Columns.Add(this.CreateDataBoundField(mstr_TblColName_Prefix, mstr_TblColName_Prefix, false, 250));
            this.spgSeedsList.Columns.Add(this.CreateDataBoundField(mstr_TblColName_Width, mstr_TblColName_Width, false, 250));

            CommandField cmdFieldDelete = new CommandField();
            cmdFieldDelete.HeaderText = "Delete";
            cmdFieldDelete.ButtonType = ButtonType.Image;
            cmdFieldDelete.DeleteImageUrl = "/_layouts/images/delitem.gif";
            cmdFieldDelete.ShowEditButton = false;
            cmdFieldDelete.ShowInsertButton = false;
            cmdFieldDelete.ShowCancelButton = false;
            cmdFieldDelete.ShowDeleteButton = true;
            // Delete is the last column, and RowDataBound and InitializeGrid find it as
            // Columns.Count - 1.
            cmdFieldDelete.ValidationGroup = "FieldRules";
            cmdFieldDelete.ItemStyle.Wrap = false;
            this.spgSeedsList.Columns.Add(cmdFieldDelete);

            this.spgSeedsList.Columns[0].Visible = true;
            this.spgSeedsList.Columns[1].Visible = true;
            this.spgSeedsList.Columns[this.spgSeedsList.Columns.Count - 1].Visible = true;

            if (!string.IsNullOrEmpty(hdnGridMode.Text))
            {
                btnAddItem.Visible = true;
                lnkAddNew.Visible = true;
            }
            else
            {
                btnAddItem.Visible = false;
                lnkAddNew.Visible = false;
            }
        }

        private void DataBindGridColumns()
        {
            // Columns[3] must be the Scope DropDownField added by InitializeGrid; the cast throws
            // if the column order changes.
            Class.Utility.DropDownField ddfScope = (Class.Utility.DropDownField)this.spgSeedsList.Columns[3];

            // List scope is offered only when the query string names a list, matching
            // GetCountersInWebAndListScope, which reads list-scoped keys only when a list is
            // known.
            if (string.IsNullOrEmpty(this.Request.QueryString["List"]))
            {
                ddfScope.DataSource = new List<string>() { SPScope.Web.ToString(), SPScope.SiteCollection.ToString() };
            }
            else
            {
                ddfScope.DataSource = new List<string>() { SPScope.List.ToString(), SPScope.Web.ToString(), SPScope.SiteCollection.ToString() };
            }
        }

        private Class.Utility.DropDownField CreateDropDownField(string vstrHeaderText, string vstrDataField, int intWidth)
        {
            Class.Utility.DropDownField objDropDownField = new Class.Utility.DropDownField();
            objDropDownField.HeaderText = vstrHeaderText;
            objDropDownField.DataField = vstrDataField;
            objDropDownField.HeaderStyle.Wrap = false;
            objDropDownField.HeaderStyle.Width = intWidth;
            objDropDownField.ItemStyle.Wrap = false;
            objDropDownField.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
            return objDropDownField;
        }

        /// <summary>
        /// With ReadOnly false, a bound cell renders a TextBox in edit mode, which RowUpdating
        /// reads as Controls[0].
        /// </summary>
        private BoundField CreateDataBoundField(string vstrHeaderText, string vstrDataField, bool blnReadOnly, int intWidth)
        {
            BoundField objBoundField = new BoundField();
            objBoundField.HeaderText = vstrHeaderText;
            objBoundField.DataField = vstrDataField;
            objBoundField.ReadOnly = blnReadOnly;
            objBoundField.ItemStyle.Width = intWidth;
            return objBoundField;
        }

        /// <summary>
        /// Columns are added without a type, so each is a string column. The Validated flag is
        /// therefore held as the text True or False.
        /// </summary>
        private System.Data.DataTable CreateSeedsDataTable()
        {
            System.Data.DataTable objNewDataTable = new System.Data.DataTable("Seeds");
            objNewDataTable.Columns.Add(mstr_TblColName_SeedName);
            objNewDataTable.Columns.Add(mstr_TblColName_Scope);
            objNewDataTable.Columns.Add(mstr_TblColName_NextValue);
            objNewDataTable.Columns.Add(mstr_TblColName_Prefix);
            objNewDataTable.Columns.Add(mstr_TblColName_Width);
            objNewDataTable.Columns.Add(mstr_TblColName_Validated);
            return objNewDataTable;
        }

        #endregion

        #region Grid Event Handler Methods

        protected void spgSeedsList_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // e.RowIndex is used directly as the table row index, which relies on the grid showing
            // the table rows in the same order.
            System.Data.DataRow row = this.GridSeedsData.Rows[e.RowIndex];

            // The property-bag entry is removed at once, before Save. Leaving with Cancel does not
            // bring it back.
            this.RemoveSeed(row);

            // The row is then dropped from the table, and the table is stored in view state again.
            this.GridSeedsData.Rows.RemoveAt(e.RowIndex);
            this.GridSeedsData = this.GridSeedsData;
        }

        protected void spgSeedsList_RowDeleted(object sender, GridViewDeletedEventArgs e)
        {
            this.lblValidationError.Text = "";

            this.lnkAddNew.Enabled = true;
            this.btnAddItem.Enabled = true;

            // Back to browse mode after a delete, with the add controls enabled again.
            this.spgSeedsList.EditIndex = -1;

            this.hdnGridMode.Text = "Safe";
        }

        protected void spgSeedsList_RowEditing(object sender, GridViewEditEventArgs e)
        {
            this.spgSeedsList.EditIndex = e.NewEditIndex;
            // A row read from storage, or one already accepted by RowUpdating, has Validated true.
            // Editing it locks name and scope, so only next value, prefix and width can change. A
            // newly added row stays fully editable.
            if (Conversion.NullToBoolean(this.GridSeedsData.Rows[e.NewEditIndex][mstr_TblColName_Validated], true) == true)
            {
                SetGridColumnsReadOnly(true);
            }

            // Empty mode hides the add controls and the buttons of every other row while this row
            // is edited.
            this.hdnGridMode.Text = string.Empty;
        }

        private void spgSeedsList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The edited row shows Update (cell 0) and Cancel (cell 1) and hides Delete.
                if ((e.Row.RowState & DataControlRowState.Edit) > 0)
                {
                    this.CellControlsVisible(e.Row.Cells[0], true);
                    this.CellControlsVisible(e.Row.Cells[1], true);
                    this.CellControlsVisible(e.Row.Cells[this.spgSeedsList.Columns.Count - 1], false);
                }
                else if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    // In browse mode the other rows show Edit and Delete. While a row is edited,
                    // the non-edited rows lose all buttons, so only the edited row can act.
                    if (!string.IsNullOrEmpty(this.hdnGridMode.Text))
                    {
                        this.CellControlsVisible(e.Row.Cells[0], true);
                        this.CellControlsVisible(e.Row.Cells[1], false);
                        this.CellControlsVisible(e.Row.Cells[this.spgSeedsList.Columns.Count - 1], true);
                    }
                    else
                    {
                        this.CellControlsVisible(e.Row.Cells[0], false);
                        this.CellControlsVisible(e.Row.Cells[1], false);
                        this.CellControlsVisible(e.Row.Cells[this.spgSeedsList.Columns.Count - 1], false);
                    }
                }
            }
        }

        /// <summary>
        /// Hides or shows each control inside the cell, not the cell itself.
        /// </summary>
        private void CellControlsVisible(TableCell cell, bool vblnVisible)
        {
            foreach (Control control in cell.Controls)
            {
                control.Visible = vblnVisible;
            }
        }

        /// <summary>
        /// Locks or unlocks the Seed Name and Scope columns. A read-only cell renders text instead
        /// of an input, which getSeedNameFromGridRow and getSeedScopeFromGridRow handle.
        /// </summary>
        private void SetGridColumnsReadOnly(bool readOnly)
        {
            ((BoundField)this.spgSeedsList.Columns[2]).ReadOnly = readOnly;
            ((Class.Utility.DropDownField)this.spgSeedsList.Columns[3]).ReadOnly = readOnly;
        }

        protected void spgSeedsList_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            this.EnsureChildControls();

            // The table row and the rendered grid row share e.RowIndex. Cells 4 to 6 hold the
            // TextBox editors of the bound fields, while cells 2 and 3 may be plain text when
            // locked.
            System.Data.DataRow objUpdatedRow = this.GridSeedsData.Rows[e.RowIndex];
            GridViewRow objNewRow = this.spgSeedsList.Rows[e.RowIndex];

            objUpdatedRow[mstr_TblColName_SeedName] = this.getSeedNameFromGridRow(objNewRow);
            objUpdatedRow[mstr_TblColName_Scope] = this.getSeedScopeFromGridRow(objNewRow);
            objUpdatedRow[mstr_TblColName_NextValue] = ((TextBox)(objNewRow.Cells[4].Controls[0])).Text;
            objUpdatedRow[mstr_TblColName_Prefix] = ((TextBox)(objNewRow.Cells[5].Controls[0])).Text;
            objUpdatedRow[mstr_TblColName_Width] = ((TextBox)(objNewRow.Cells[6].Controls[0])).Text;

            // The new values are already in the table before validation, so a rejected edit is
            // shown again with what the user typed.
            if (!this.IsValidData(objNewRow, e.RowIndex))
            {
                objUpdatedRow[mstr_TblColName_Validated] = false;
                // Cancelling the update keeps the row in edit mode. Marking it not validated means
                // a later Cancel removes the row from the table (see RowCancelingEdit), and its
                // next edit does not lock name and scope.
                e.Cancel = true;
            }
            else
            {
                // A valid row leaves edit mode and re-enables adding.
                objUpdatedRow[mstr_TblColName_Validated] = true;
                e.Cancel = false;

                this.lnkAddNew.Enabled = true;
                this.btnAddItem.Enabled = true;

                this.spgSeedsList.EditIndex = -1;

                this.hdnGridMode.Text = "Safe";
            }

            //Keep the edited row in the view state, as RowDeleting does, so that Save writes it.
            this.GridSeedsData = this.GridSeedsData;
        }

        private bool IsValidData(GridViewRow vobjNewRow, int vintRowIndex)
        {
            string strNewRowSeedName = this.getSeedNameFromGridRow(vobjNewRow);
            string strNewRowSeedScope = this.getSeedScopeFromGridRow(vobjNewRow);

            // An empty name fails first, and its message is left in lblValidationError for the
            // user.
            if (strNewRowSeedName == string.Empty)
            {
                this.lblValidationError.Text = "Seed name can not be empty.";
                return false;
            }

            // Checks against the rendered grid rows rather than the table, so the other rows are
            // compared as they were last bound.
            for (int intGridRowIndex = 0; intGridRowIndex < this.spgSeedsList.Rows.Count; intGridRowIndex++)
            {
                if (intGridRowIndex != vintRowIndex)
                {
                    GridViewRow objExistingRow = this.spgSeedsList.Rows[intGridRowIndex];
                    string strExistingRowSeedName = this.getSeedNameFromGridRow(objExistingRow);
                    string strExistingRowSeedScope = this.getSeedScopeFromGridRow(objExistingRow);

                    // Name and scope are joined and compared as one string. For example, Inv in
                    // Web clashes with another Inv in Web but not with Inv in List.
                    if (strNewRowSeedName + strNewRowSeedScope == strExistingRowSeedName + strExistingRowSeedScope)
                    {
                        this.lblValidationError.Text = "Seed with the same name in the same scope already exists.";
                        return false;
                    }
                }
            }

            // Clears any earlier message once a row passes.
            this.lblValidationError.Text = "";

            return true;
        }

        private string getSeedNameFromGridRow(GridViewRow vobjGridRow)
        {
            string strSeedName;
            // An edit cell holds a TextBox. A read-only or browse cell has no controls and shows
            // the name as cell text.
            if (vobjGridRow.Cells[2].Controls.Count > 0)
            {
                strSeedName = ((TextBox)(vobjGridRow.Cells[2].Controls[0])).Text;
            }
            else
            {
                //A read-only cell shows the name HTML-encoded.
                strSeedName = SPEncode.HtmlDecode(vobjGridRow.Cells[2].Text);
            }

            return strSeedName;
        }

        private string getSeedScopeFromGridRow(GridViewRow vobjGridRow)
        {
            string strSeedScope;
            // In edit mode the scope cell holds a DropDownList. Otherwise the scope is taken from
            // the cell text as it is.
            if (vobjGridRow.Cells[3].Controls.Count > 0)
            {
                strSeedScope = ((DropDownList)(vobjGridRow.Cells[3].Controls[0])).SelectedValue;
            }
            else
            {
                strSeedScope = vobjGridRow.Cells[3].Text;
            }

            return strSeedScope;
        }

        protected void spgSeedsList_RowUpdated(object sender, GridViewUpdatedEventArgs e)
        {
            // Unlocks name and scope and returns the grid to browse mode after an update.
            this.SetGridColumnsReadOnly(false);

            this.lnkAddNew.Enabled = true;
            this.btnAddItem.Enabled = true;

            this.spgSeedsList.EditIndex = -1;

            this.hdnGridMode.Text = "Safe";
        }

        protected void spgSeedsList_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // When the row being edited was never validated, such as a new row or one whose update
            // was rejected, cancelling removes it from the table instead of restoring it.
            if (this.spgSeedsList.EditIndex > -1 && Conversion.NullToBoolean(this.GridSeedsData.Rows[this.spgSeedsList.EditIndex][mstr_TblColName_Validated], true) == false)
            {
                this.GridSeedsData.Rows.RemoveAt(this.spgSeedsList.EditIndex);
                this.GridSeedsData = this.GridSeedsData;
            }

            // Unlocks name and scope so that the next added row is fully editable.
            this.SetGridColumnsReadOnly(false);

            this.lblValidationError.Text = "";

            this.lnkAddNew.Enabled = true;
            this.btnAddItem.Enabled = true;

            this.spgSeedsList.EditIndex = -1;

            this.hdnGridMode.Text = "Safe";
        }

        protected void lnkAddNew_Click(object sender, EventArgs e)
        {
            AddNewRowCommonLogic();
        }

        protected void btnAddItem_Click(object sender, ImageClickEventArgs e)
        {
            AddNewRowCommonLogic();
        }

        private void AddNewRowCommonLogic()
        {
            // The add controls are disabled first; if the last row fails validation below, the
            // method returns before anything is added.
            this.lnkAddNew.Enabled = false;
            this.btnAddItem.Enabled = false;

            if (this.spgSeedsList.Rows.Count > 0)
            {
                // The last rendered row is normally the most recently added one, and it must pass
                // IsValidData before another row is added.
                int gridRowToValidate = this.spgSeedsList.Rows.Count - 1;
                GridViewRow rowToValidate = this.spgSeedsList.Rows[gridRowToValidate];
                if (!this.IsValidData(rowToValidate, gridRowToValidate))
                {
                    return;
                }
            }

            AddNewRow();

            //This should be done before Binding the grid view because Rows become readonly after a new row is added.
            SetGridColumnsReadOnly(false);

            // The new row is last in the table, so its index opens it in edit mode at the
            // PreRender bind. For example, with 3 rows the table grows to 4 and EditIndex becomes
            // 3.
            this.spgSeedsList.EditIndex = this.GridSeedsData.Rows.Count - 1;

            this.hdnGridMode.Text = string.Empty;
        }

        private void AddNewRow()
        {
            // Reading GridSeedsData loads mobjCounterSeeds, which the lines below use directly.
            System.Data.DataRow objNewRow = this.GridSeedsData.NewRow();
            objNewRow[mstr_TblColName_SeedName] = "Seed Name";
            objNewRow[mstr_TblColName_Scope] = "List";
            objNewRow[mstr_TblColName_NextValue] = "1";
            objNewRow[mstr_TblColName_Prefix] = "";
            objNewRow[mstr_TblColName_Width] = "";
            // Validated false marks the row as not yet accepted, so RowEditing leaves it editable
            // and Cancel removes it.
            objNewRow[mstr_TblColName_Validated] = false;

            mobjCounterSeeds.Rows.Add(objNewRow);
            mobjCounterSeeds.AcceptChanges();

            // Stores the enlarged table in view state so the new row survives the next postback.
            this.GridSeedsData = mobjCounterSeeds;
        }

        #endregion

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Begin shows the long-operation page, and End redirects to the field page, so this
            // page renders no response of its own.
            using (SPLongOperation objLongOperation = new SPLongOperation(this.Page))
            {
                objLongOperation.LeadingHTML = "Saving Seed data.";
                objLongOperation.TrailingHTML = "Saving Seed data complete.";
                objLongOperation.Begin();

                // Saves the table loaded in OnLoad. Each row is written whatever its Validated
                // value, and deleted rows were already removed from the property bags.
                this.SaveSeeds(mobjCounterSeeds);

                objLongOperation.End(this.getPreviousPageUrl());
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves without writing, although any deletes made on this page are already stored.
            this.Response.Redirect(this.getPreviousPageUrl());
        }

        private string getPreviousPageUrl()
        {
            // Carries the caller's seed choices back to it. For example, UserEditable=1,
            // SelectedScope=Web and SelectedSeed=Inv give
            // &UserEditable=1&SelectedScope=Web&SelectedSeed=Inv, each value URL-encoded.
            string strPreviousState = "&UserEditable=" + SPEncode.UrlEncode(this.Request.QueryString["UserEditable"])
                                      + "&SelectedScope=" + SPEncode.UrlEncode(this.Request.QueryString["SelectedScope"])
                                      + "&SelectedSeed=" + SPEncode.UrlEncode(this.Request.QueryString["SelectedSeed"]);

            // With no Field parameter the user goes to FldNewEx.aspx with the type, display name
            // and description parameters. Otherwise the user goes to FldEditEx.aspx with the list
            // and field.
            if (string.IsNullOrEmpty(SPEncode.UrlEncode(this.Request.QueryString["Field"])))
            {
                return SPContext.Current.Web.Url + "/_layouts/FldNewEx.aspx"
                                                 + "?List=" + SPEncode.UrlEncode(this.Request.QueryString["List"])
                                                 + "&FieldTypeParam=" + SPEncode.UrlEncode(this.Request.QueryString["FieldTypeParam"])
                                                 + "&DisplayNameParam=" + SPEncode.UrlEncode(this.Request.QueryString["DisplayNameParam"])
                                                 + "&DescriptionParam=" + SPEncode.UrlEncode(this.Request.QueryString["DescriptionParam"])
                                                 + "&VldFormulaParam="
                                                 + "&VldMessageParam=" + strPreviousState;
            }
            else
            {
                return SPContext.Current.Web.Url + "/_layouts/FldEditEx.aspx"
                                                 + "?List=" + SPEncode.UrlEncode(this.Request.QueryString["List"])
                                                 + "&Field=" + SPEncode.UrlEncode(this.Request.QueryString["Field"])
                                                 + strPreviousState;
            }
        }

        #region Convert To / From String

        private System.Data.DataTable StringToDataTable(string strDataTable)
        {
            System.Data.DataTable objDataTable = null;
            DataSet objDataSet = new DataSet();
            try
            {
                // Reads the XML written by DataTableToString, whose inline schema rebuilds the six
                // string columns.
                StringReader srMemoryXML = new StringReader(strDataTable);
                XmlReaderSettings objReaderSettings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so the reader neither
                // processes a DTD nor fetches external resources.
                objReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                objReaderSettings.XmlResolver = null;
                objDataSet.ReadXml(XmlReader.Create(srMemoryXML, objReaderSettings));
                // Any failure is swallowed and null is returned, which GridSeedsData passes on.
                objDataTable = objDataSet.Tables[0];
            }
            catch
            {
                //Do Nothing.
            }

            return objDataTable;
        }

        private string DataTableToString(System.Data.DataTable dtbTable)
        {
            string strReturnString = string.Empty;
            using (StringWriter stw = new StringWriter())
            {
                // WriteSchema puts the column definitions into the XML, so StringToDataTable can
                // rebuild the table even when it has no rows.
                dtbTable.WriteXml(stw, System.Data.XmlWriteMode.WriteSchema, true);
                strReturnString = stw.ToString();
            }

            return strReturnString;
        }
        #endregion


        internal SPList GetCurrentList()
        {
            // Site is a URL, while Web and List are GUIDs in the query string. List is optional,
            // and null is returned when it is missing.
            string strCurrentSPSiteUrl = SPEncode.UrlDecodeAsUrl(this.Request.QueryString["Site"]);
            SPList splCurrentList = null;

            // Elevated code runs as the application pool account, so the check below applies the
            // current user's own rights instead.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The list is handed out, so its site and web are not disposed here: disposing the site closes its webs.
                SPSite currentElevatedSPSite = new SPSite(strCurrentSPSiteUrl);
                // A Web value that is not a GUID makes this constructor throw.
                Guid guidSPWebID = new Guid(SPEncode.HtmlDecode(this.Request.QueryString["Web"]));

                SPWeb currentElevatedSPWeb = currentElevatedSPSite.AllWebs[guidSPWebID];
                // The web and its seeds are read elevated: only for a user who may view the web.
                if (!currentElevatedSPWeb.DoesUserHavePermissions(SPContext.Current.Web.CurrentUser.LoginName, SPBasePermissions.ViewPages))
                {
                    throw new UnauthorizedAccessException();
                }
                if (!string.IsNullOrEmpty(this.Request.QueryString["List"]))
                {
                    Guid guidSPListID = new Guid(SPEncode.HtmlDecode(this.Request.QueryString["List"]));
                    splCurrentList = currentElevatedSPWeb.Lists[guidSPListID];
                }
            });

            return splCurrentList;
        }

        /// <summary>
        /// Reuses the list's parent web when there is a list; otherwise it opens the web named by
        /// the Site and Web query parameters, elevated.
        /// </summary>
        internal SPWeb GetCurrentListParentWeb(SPList list)
        {
            if (list != null)
            {
                return list.ParentWeb;
            }
            else
            {
                string strCurrentSPSiteUrl = SPEncode.UrlDecodeAsUrl(this.Request.QueryString["Site"]);
                SPWeb objListParentWeb = null;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // The web is handed out, so its site is not disposed here: disposing the site closes its webs.
                    SPSite currentElevatedSPSite = new SPSite(strCurrentSPSiteUrl);
                    Guid guidSPWebID = new Guid(SPEncode.HtmlDecode(this.Request.QueryString["Web"]));
                    objListParentWeb = currentElevatedSPSite.AllWebs[guidSPWebID];
                });

                return objListParentWeb;
            }
        }

        /// <summary>
        /// Web and list seeds are added before site collection seeds, so they come first in the
        /// grid.
        /// </summary>
        internal void GetCounters(System.Data.DataTable vdtbSeedsTable)
        {
            GetCountersInWebAndListScope(vdtbSeedsTable);
            GetCountersInSiteCollectionScope(vdtbSeedsTable);
        }

        internal void GetCountersInWebAndListScope(System.Data.DataTable seedsDataTable)
        {
            SPList currentList = this.GetCurrentList();
            SPWeb listParentWeb = this.GetCurrentListParentWeb(currentList);

            string strListScopePrefix = string.Empty;

            if (currentList != null)
            {
                // The list prefix is needed only when a list is known. Without a list, only
                // web-scoped keys match below.
                strListScopePrefix = Class.Utility.TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.List, currentList, listParentWeb);
            }

            string strWebScopePrefix = Class.Utility.TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.Web, currentList, listParentWeb);

            // Both list and web seeds live in the parent web's property bag and are told apart
            // only by key prefix.
            foreach (string key in listParentWeb.Properties.Keys)
            {
                if ((currentList != null && key.StartsWith(strListScopePrefix)) || key.StartsWith(strWebScopePrefix))
                {
                    string seedValue = listParentWeb.Properties[key];
                    AddSeedToDataTable(seedsDataTable, seedValue);
                }
            }
        }

        internal void GetCountersInSiteCollectionScope(System.Data.DataTable vdtbSeedsTable)
        {
            SPList currentList = this.GetCurrentList();
            SPWeb listParentWeb = this.GetCurrentListParentWeb(currentList);

            string strSiteCollectionScopePrefix = Class.Utility.TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.SiteCollection, currentList, listParentWeb);
            // Site collection seeds live in the root web's property bag.
            SPWeb rootWeb = listParentWeb.Site.RootWeb;

            foreach (string key in rootWeb.Properties.Keys)
            {
                if (key.StartsWith(strSiteCollectionScopePrefix))
                {
                    string seedValue = rootWeb.Properties[key];
                    AddSeedToDataTable(vdtbSeedsTable, seedValue);
                }
            }
        }

        /// <summary>
        /// Property-bag values are positional: name, scope, last used value, prefix and width,
        /// split on commas. For example, Inv,Web,41,INV-,6 gives name Inv, scope Web, next value
        /// 42, prefix INV- and width 6. Inv alone gives scope List, next value 1, an empty prefix
        /// and width 5.
        /// </summary>
        private static void AddSeedToDataTable(System.Data.DataTable vdtbSeedsTable, string seedValue)
        {
            if (!string.IsNullOrEmpty(seedValue))
            {
                string[] seedArray = seedValue.Split(',');
                System.Data.DataRow newSeedRow = vdtbSeedsTable.NewRow();

                if (seedArray.Length > 0)
                {
                    newSeedRow[mstr_TblColName_SeedName] = seedArray[mint_PropBag_SeedName_Pos];
                }
                else
                {
                    newSeedRow[mstr_TblColName_SeedName] = string.Empty;
                }
                if (seedArray.Length > 1)
                {
                    newSeedRow[mstr_TblColName_Scope] = seedArray[mint_PropBag_Scope_Pos];
                }
                else
                {
                    newSeedRow[mstr_TblColName_Scope] = SPScope.List.ToString();
                }

                int nextValue = 0;
                if (seedArray.Length > 2)
                {
                    if (int.TryParse(seedArray[mint_PropBag_NextValue_Pos], out nextValue))
                    {
                        // The bag holds the last value used, so the grid shows one more;
                        // SetSeedInWeb subtracts it again.
                        newSeedRow[mstr_TblColName_NextValue] = (nextValue + 1).ToString();
                    }
                    else
                    {
                        // A stored value that is not a number restarts the counter at 1.
                        newSeedRow[mstr_TblColName_NextValue] = "1";
                    }
                }
                else
                {
                    newSeedRow[mstr_TblColName_NextValue] = "1";
                }

                if (seedArray.Length > 3)
                {
                    newSeedRow[mstr_TblColName_Prefix] = seedArray[mint_PropBag_Prefix_Pos];
                }
                else
                {
                    newSeedRow[mstr_TblColName_Prefix] = string.Empty;
                }
                if (seedArray.Length > 4)
                {
                    newSeedRow[mstr_TblColName_Width] = seedArray[mint_PropBag_Width_Pos];
                }
                else
                {
                    newSeedRow[mstr_TblColName_Width] = "5";
                }
                // Rows read from storage count as validated, which locks name and scope when they
                // are edited.
                newSeedRow[mstr_TblColName_Validated] = true;

                vdtbSeedsTable.Rows.Add(newSeedRow);
            }
            else
            {
                // An empty value still produces a row, with an empty name, List scope and the same
                // defaults.
                System.Data.DataRow newSeedRow = vdtbSeedsTable.NewRow();
                newSeedRow[mstr_TblColName_SeedName] = string.Empty;
                newSeedRow[mstr_TblColName_Scope] = SPScope.List.ToString();
                newSeedRow[mstr_TblColName_NextValue] = "1";
                newSeedRow[mstr_TblColName_Prefix] = string.Empty;
                newSeedRow[mstr_TblColName_Width] = "5";
                newSeedRow[mstr_TblColName_Validated] = true;
                vdtbSeedsTable.Rows.Add(newSeedRow);
            }
        }

        internal void SaveSeeds(System.Data.DataTable vdtbSeedsTable)
        {
            SPList currentList = this.GetCurrentList();
            SPWeb listParentWeb = this.GetCurrentListParentWeb(currentList);
            SPSite currentListSite = listParentWeb.Site;

            // Rows are written in order. A scope text other than List, Web or SiteCollection
            // throws and leaves the earlier rows already written.
            foreach (System.Data.DataRow objSeedRow in vdtbSeedsTable.Rows)
            {
                if (objSeedRow[mstr_TblColName_Scope].ToString() == SPScope.List.ToString())
                {
                    SetSeedInWeb(listParentWeb, SPScope.List, objSeedRow);
                }
                else if (objSeedRow[mstr_TblColName_Scope].ToString() == SPScope.Web.ToString())
                {
                    SetSeedInWeb(listParentWeb, SPScope.Web, objSeedRow);
                }
                else if (objSeedRow[mstr_TblColName_Scope].ToString() == SPScope.SiteCollection.ToString())
                {
                    // Site collection seeds go to the root web of the list's site.
                    SetSeedInWeb(currentListSite.RootWeb, SPScope.SiteCollection, objSeedRow);
                }
                else
                {
                    throw new NotSupportedException("Scope : " + objSeedRow[mstr_TblColName_Scope].ToString() + " not supported.");
                }
            }
        }

        internal void SetSeedInWeb(SPWeb web, SPScope scope, System.Data.DataRow seedRowData)
        {
            System.Threading.Mutex mutex = TAFieldCounter.MethodLocker;
            // The mutex comes from TAFieldCounter.MethodLocker, so writes here wait for any other
            // holder of that mutex. The finally block releases it.
            mutex.WaitOne();

            SPList currentList = this.GetCurrentList();
            SPWeb listParentWeb = this.GetCurrentListParentWeb(currentList);
            try
            {
                // The key is built from the scope, the list and web in the query string and the
                // seed name, as in GetCounterUniqueKey.
                string strCounterSeedKey = this.GetCounterUniqueKey(scope, currentList, listParentWeb, seedRowData[mstr_TblColName_SeedName].ToString());

                int nextValue;
                // For example, Next Value 42 is stored as 41, while text that is not a number is
                // stored as 0, which reads back as 1.
                if (!int.TryParse(seedRowData[mstr_TblColName_NextValue].ToString(), out nextValue))
                {
                    nextValue = 0;
                }
                else
                {
                    //The stored value is the last used one; 1 is added again when the seeds are read.
                    nextValue = nextValue - 1;
                }
                // Written in the same field order that AddSeedToDataTable reads back.
                string strCounterSeedValue = seedRowData[mstr_TblColName_SeedName].ToString() + ","
                                           + seedRowData[mstr_TblColName_Scope].ToString() + ","
                                           + nextValue.ToString() + ","
                                           + seedRowData[mstr_TblColName_Prefix].ToString() + ","
                                           + seedRowData[mstr_TblColName_Width].ToString();

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // recreate the site object because we switch the security context
                    // to elevated privilege to avoid Access Denied, for a user who may manage the web's lists.
                    using (SPSite elevatedSite = new SPSite(web.Site.ID))
                    {
                        using (SPWeb elevatedWeb = elevatedSite.OpenWeb(web.ID))
                        {
                            if (!elevatedWeb.DoesUserHavePermissions(SPContext.Current.Web.CurrentUser.LoginName, SPBasePermissions.ManageLists))
                            {
                                throw new UnauthorizedAccessException();
                            }
                            // The previous AllowUnsafeUpdates value is kept and restored after the
                            // property write.
                            bool allowUnsafeUpdates = elevatedWeb.AllowUnsafeUpdates;
                            elevatedWeb.AllowUnsafeUpdates = true;

                            // An existing key is overwritten, so saving an unchanged row rewrites
                            // the same value.
                            if (elevatedWeb.Properties.ContainsKey(strCounterSeedKey))
                            {
                                elevatedWeb.Properties[strCounterSeedKey] = strCounterSeedValue;
                            }
                            else
                            {
                                elevatedWeb.Properties.Add(strCounterSeedKey, strCounterSeedValue);
                            }
                            // Properties.Update writes the bag; the web Update follows once the
                            // flag is restored.
                            elevatedWeb.Properties.Update();
                            elevatedWeb.AllowUnsafeUpdates = allowUnsafeUpdates;
                            elevatedWeb.Update();
                        }
                    }
                });
            }
            finally
            {
                // Released even when the permission check or an update throws.
                mutex.ReleaseMutex();
                mutex = null;
            }
        }

        internal void RemoveSeed(System.Data.DataRow vdrDeleted)
        {
            SPList currentList = this.GetCurrentList();
            SPWeb listParentWeb = this.GetCurrentListParentWeb(currentList);

            // Uses the same scope dispatch as SaveSeeds: List and Web keys in the list's parent
            // web and SiteCollection keys in the root web. Any other scope text throws before
            // anything is removed.
            if (vdrDeleted[mstr_TblColName_Scope].ToString() == SPScope.List.ToString())
            {
                RemoveSeedInWeb(listParentWeb, SPScope.List, vdrDeleted);
            }
            else if (vdrDeleted[mstr_TblColName_Scope].ToString() == SPScope.Web.ToString())
            {
                RemoveSeedInWeb(listParentWeb, SPScope.Web, vdrDeleted);
            }
            else if (vdrDeleted[mstr_TblColName_Scope].ToString() == SPScope.SiteCollection.ToString())
            {
                RemoveSeedInWeb(listParentWeb.Site.RootWeb, SPScope.SiteCollection, vdrDeleted);
            }
            else
            {
                throw new NotSupportedException("Scope " + vdrDeleted[mstr_TblColName_Scope].ToString() + " not supported.");
            }
        }

        internal void RemoveSeedInWeb(SPWeb web, SPScope scope, System.Data.DataRow deletedDataRow)
        {
            System.Threading.Mutex mutex = TAFieldCounter.MethodLocker;
            mutex.WaitOne();

            SPList currentList = this.GetCurrentList();
            SPWeb listWeb = this.GetCurrentListParentWeb(currentList);

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // recreate the site object because we switch the security context
                    // to elevated privilege to avoid Access Denied, for a user who may manage the web's lists.
                    using (SPSite elevatedSite = new SPSite(web.Site.ID))
                    {
                        using (SPWeb elevatedWeb = elevatedSite.OpenWeb(web.ID))
                        {
                            if (!elevatedWeb.DoesUserHavePermissions(SPContext.Current.Web.CurrentUser.LoginName, SPBasePermissions.ManageLists))
                            {
                                throw new UnauthorizedAccessException();
                            }
                            bool allowUnsafeUpdates = elevatedWeb.AllowUnsafeUpdates;
                            elevatedWeb.AllowUnsafeUpdates = true;
                            // The key is computed the same way as in SetSeedInWeb, so a removal
                            // finds the entry a save wrote for the same name and scope.
                            string key = GetCounterUniqueKey(scope, currentList, listWeb, deletedDataRow[mstr_TblColName_SeedName].ToString());


                            // A missing key is skipped, but the web is still updated below.
                            if (elevatedWeb.Properties.ContainsKey(key))
                            {
                                elevatedWeb.Properties.Remove(key);
                                elevatedWeb.Properties[key] = null;
                                elevatedWeb.Update();
                                elevatedWeb.Properties.Update();
                            }

                            elevatedWeb.AllowUnsafeUpdates = allowUnsafeUpdates;
                            elevatedWeb.Update();
                        }
                    }
                });
            }
            finally
            {
                mutex.ReleaseMutex();
                mutex = null;
            }
        }

        internal string GetCounterUniqueKey(SPScope scope, SPList list, SPWeb listParentWeb, string seedName)
        {
            string strCounterSeedKey = string.Empty;

            switch (scope)
            {
                case SPScope.List:
                    strCounterSeedKey = Class.Utility.TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.List, list, listParentWeb) + seedName;
                    break;

                case SPScope.Web:
                    strCounterSeedKey = Class.Utility.TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.Web, list, listParentWeb) + seedName;
                    break;

                case SPScope.SiteCollection:
                    strCounterSeedKey = Class.Utility.TAFieldCounterUtility.GetSeedKeyPrefix(SPScope.SiteCollection, list, listParentWeb) + seedName;
                    break;

                // Only the three scopes handled above are valid; any other SPScope value throws.
                default:
                    throw new ApplicationException("Invalid Scope!");
            }

            // The whole key is lowercased, so seed names that differ only in case map to the same
            // property-bag entry.
            return strCounterSeedKey.ToLower();
        }
    }
}
