using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Landetor.SPF.Fields.Utilities;


namespace Landetor.SPF.Fields.Counter.Class.Utility
{
    /// <summary>
    /// Inherits a System.Web.UI.WebControls.DataControlField in order to get a dropdown list that 
    /// works with data-binding when used in conjunction with a System.Web.UI.WebControls.GridView.
    /// </summary>
    public class DropDownField : DataControlField
    {
        /// <summary>
        /// The source object that inherits from ICollection
        /// </summary>
        public ICollection DataSource;

        /// <summary>
        /// This property will hold and returns the name of the field to be mapped to the underlying data source object.
        /// </summary>
        public string DataField = string.Empty;

        /// <summary>
        /// This property will hold and returns the user control name for the data text field.
        /// </summary>
        public string DataTextField = string.Empty;

        /// <summary>
        /// This property will hold and returns the user control name for the data value field.
        /// </summary>
        public string DataValueField = string.Empty;

        /// <summary>
        /// If true, this field will be read-only and will not be editable in the GridView.
        /// </summary>
        public bool ReadOnly;

        /// <summary>
        /// Must return a DropDownField, because CopyProperties casts the new field to that type.
        /// </summary>
        protected override DataControlField CreateField()
        {
            return new DropDownField();
        }

        /// <summary>
        /// DataSource is assigned by reference, so the copy and the original share one collection.
        /// </summary>
        protected override void CopyProperties(DataControlField newField)
        {
            base.CopyProperties(newField);
            ((DropDownField)(newField)).DataSource = this.DataSource;
            ((DropDownField)(newField)).DataField = this.DataField;
            ((DropDownField)(newField)).DataTextField = this.DataTextField;
            ((DropDownField)(newField)).DataValueField = this.DataValueField;
            ((DropDownField)(newField)).ReadOnly = this.ReadOnly;
        }

        /// <summary>
        /// Reads the six-slot array written by SaveViewState, in the same order. An array of any
        /// other length is ignored, base state included. The five own values are restored only when
        /// none of them is null.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            object[] states = null;

            if (savedState != null)
            {
                states = (object[])savedState;
                if (states.Length == 6)
                {
                    base.LoadViewState(states[0]);
                    if (((states != null) && (states[1] != null)) && ((states[2] != null) && (states[3] != null) && (states[4] != null) && (states[5] != null)))
                    {
                        this.DataSource = ((ICollection)states[1]);
                        this.DataField = ((string)states[2]);
                        this.DataTextField = ((string)states[3]);
                        this.DataValueField = ((string)states[4]);
                        this.ReadOnly = ((bool)states[5]);
                    }
                }
            }
        }

        /// <summary>
        /// Slot order must match LoadViewState. DataSource is stored in view state too, so its
        /// contents must be storable there.
        /// </summary>
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            return new object[] { baseState, this.DataSource, this.DataField, this.DataTextField, this.DataValueField, this.ReadOnly };
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            // In the flags enum, Normal=0, Alternate=1, Selected=2, Edit=4 and Insert=8. Values
            // below 4 are display-only: Alternate|Selected = 3 shows text, while Alternate|Edit =
            // 5 gets a dropdown.
            switch (cellType)
            {
                case DataControlCellType.DataCell:

                    // Rows that are neither in edit nor in insert mode only show the value
                    if (rowState < DataControlRowState.Edit)
                    {
                        // Attach databinding to show the formatted value
                        cell.DataBinding += new EventHandler(cell_ItemDataBinding);
                    }
                    else
                    {
                        // Items are filled from DataSource as the control is created, so
                        // DataSource must be set before rows are built.
                        DropDownList ddlDropdownList = new DropDownList();
                        ddlDropdownList.Enabled = !this.ReadOnly;
                        this.ApplyDropdownChoices(ddlDropdownList);
                        cell.Controls.Add(ddlDropdownList);

                        // Super-Important: Do this after adding the control to the list of
                        // controls. Otherwise, the events won't be hooked up.
                        //
                        // Only attach if the calling config had a DataField with it,
                        // to avoid a null reference exception
                        if (!string.IsNullOrEmpty(this.DataField) && this.Visible)
                        {
                            ddlDropdownList.DataBinding += new EventHandler(ddlDropDownList_DataBinding);
                        }
                    }

                    break;

                case DataControlCellType.Header:
                    cell.Text = this.HeaderText;
                    break;

                case DataControlCellType.Footer:
                    cell.Text = this.FooterText;
                    break;
            }
        }

        /// <summary>
        /// Selects the item whose value equals the bound property, after it is formatted as a
        /// string.
        /// </summary>
        private void ddlDropDownList_DataBinding(object sender, EventArgs e)
        {
            // Get the target control and the data object bound to it
            if (sender is DropDownList)
            {
                DropDownList ddlCurrentDropdown = (DropDownList)sender;
                Object objDataItem = DataBinder.GetDataItem(ddlCurrentDropdown.NamingContainer);
                ApplyDropdownSelectedValue(ddlCurrentDropdown,
                                           this.FormatValueForDropDownList(DataBinder.GetPropertyValue(objDataItem, DataField)));
            }
        }

        /// <summary>
        /// SelectedValue is set only when a matching item exists. A value not in the list leaves
        /// the current selection unchanged.
        /// </summary>
        private void ApplyDropdownSelectedValue(DropDownList vddlDropdown, string vstrSelectedValue)
        {
            foreach (ListItem liListItem in vddlDropdown.Items)
            {
                if (liListItem.Value == vstrSelectedValue)
                {
                    vddlDropdown.SelectedValue = vstrSelectedValue;
                    return;
                }
            }
        }

        /// <summary>
        /// If ExtractValuesFromCell is called by a calling control, this will figure out what was selected.
        /// </summary>
        public override void ExtractValuesFromCell(System.Collections.Specialized.IOrderedDictionary dictionary, DataControlFieldCell cell, System.Web.UI.WebControls.DataControlRowState rowState, bool includeReadOnly)
        {
            // Very important, base can handle some other things in some edge cases.
            base.ExtractValuesFromCell(dictionary, cell, rowState, includeReadOnly);

            // Stays null, and is stored as null, when the cell holds no control.
            string strValue = null;

            // A read-only field's dropdown is disabled and posts nothing: its value is the one it was bound to.
            if (this.ReadOnly && !includeReadOnly)
            {
                return;
            }
            if (cell.Controls.Count > 0)
            {
                // An editable dropdown is read from the posted form under its UniqueID. If that
                // key is not posted, the value is an empty string.
                strValue = this.ReadOnly ? ((DropDownList)cell.Controls[0]).SelectedValue : this.ReadFormVariable(cell.Controls[0]);
            }

            // Add the value to the dictionary, take the old one out if it exists.
            if (dictionary.Contains(this.DataField))
            {
                dictionary[this.DataField] = strValue;
            }
            else
            {
                dictionary.Add(this.DataField, strValue);
            }


        }



        /// <summary>
        /// Linear scan of the posted keys. The first key equal to UniqueID wins, and an empty
        /// string is returned when none matches.
        /// </summary>
        private string ReadFormVariable(Control control)
        {
            for (int intI = 0; intI < control.Page.Request.Form.AllKeys.Length; intI++)
            {
                if (control.Page.Request.Form.AllKeys[intI].Equals(control.UniqueID))
                {
                    return control.Page.Request.Form[intI];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// This is the event handler that determines what gets added to the cell when it is only displayed.
        /// </summary>
        private void cell_ItemDataBinding(object sender, EventArgs e)
        {
            // Only works inside SPGridView rows. Under any other row type the cast throws.
            TableCell cell = (TableCell)sender;
            SPGridViewRow objCurrentRow = (SPGridViewRow)cell.NamingContainer;

            try
            {
                cell.Text = this.FormatValueForDisplay(DataBinder.GetPropertyValue(objCurrentRow.DataItem,
                DataField));
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new ApplicationException("Specified DataField was not found.", ex);
            }
            catch (Exception ex)
            {
                // Unwraps one level of inner exception so the message carries the underlying
                // cause.
                Exception objCause = ex.InnerException == null ? ex : ex.InnerException;
                throw new ApplicationException(objCause.ToString(), objCause);
            }
        }

        /// <summary>
        /// This function masks any underlying user data that is represented by an ID or other field.
        /// In other words, it converts a data value (such as an ID) into a human-readable description (say,
        /// "Active") for the user.
        /// </summary>
        protected virtual string FormatValueForDisplay(object vobjValue)
        {
            // Convert an ID to user readable form
            string strValue = Conversion.NullToString(vobjValue, string.Empty);
            // With no DataTextField, the value field doubles as the display text.
            string strDataTextFieldHeldValue = this.DataTextField;

            if (string.IsNullOrEmpty(strDataTextFieldHeldValue))
            {
                strDataTextFieldHeldValue = this.DataValueField;
            }

            // The first matching item wins, and nothing matching gives an empty string. Example:
            // with DataValueField "ID" and DataTextField "Title", item {ID=2, Title="Active"}
            // turns the value 2 into "Active".
            foreach (object objDataItem in this.DataSource)
            {
                // Handle the simple string case
                if (objDataItem.GetType().ToString() == "System.String")
                {
                    if (strValue == objDataItem.ToString())
                    {
                        return strValue;
                    }
                    else
                    {
                        continue;
                    }
                }

                if (!string.IsNullOrEmpty(this.DataValueField))
                {
                    // Compares the formatted property value as a string, which is case-sensitive.
                    if (DataBinder.GetPropertyValue(objDataItem, this.DataValueField, null) == strValue)
                    {
                        return DataBinder.GetPropertyValue(objDataItem, strDataTextFieldHeldValue, null);
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (strValue == objDataItem.ToString())
                {
                    return strValue;
                }
                else
                {
                    continue;
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Converts the bound data value into the value to select in the dropdown list.
        /// </summary>
        protected virtual string FormatValueForDropDownList(object vobjValue)
        {
            return Conversion.NullToString(vobjValue, string.Empty);
        }

        /// <summary>
        /// This function will search the object passed as data source for a field that contains the DataTextField value and use its value to add a new
        /// item to the passed dropdown control.
        /// </summary>
        /// <param name="vddlDropDownList">The dropdown control to add the item</param>
        private void ApplyDropdownChoices(DropDownList vddlDropDownList)
        {
            ListItem liListItem;
            string strDataTextFieldHeldValue = this.DataTextField;

            if (string.IsNullOrEmpty(strDataTextFieldHeldValue))
            {
                strDataTextFieldHeldValue = this.DataValueField;
            }

            // Clearing first keeps repeated calls from adding the items twice.
            vddlDropDownList.Items.Clear();
            foreach (object objDataItem in this.DataSource)
            {
                // Handle the simple string case
                if (objDataItem.GetType().ToString() == "System.String")
                {
                    // If we are given a string item, we can only support
                    // simple string databinding. The value returned
                    // will actually be the object.
                    liListItem = new ListItem(objDataItem.ToString(), objDataItem.ToString());
                    vddlDropDownList.Items.Add(liListItem);
                }
                else if (!string.IsNullOrEmpty(this.DataValueField))
                {
                    liListItem = new ListItem(DataBinder.GetPropertyValue(objDataItem, strDataTextFieldHeldValue, null), DataBinder.GetPropertyValue(objDataItem, this.DataValueField, null));
                    vddlDropDownList.Items.Add(liListItem);
                }
                else
                {
                    // Just try using ToString()
                    liListItem = new ListItem(objDataItem.ToString(), objDataItem.ToString());
                    vddlDropDownList.Items.Add(liListItem);
                }
            }

        }
    }
}
