using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Landetor.PS.Snapshots.Licensing;
using System.Drawing;
using System.Web.UI;
using Landetor.PS.Snapshots;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// This class provides helper functions for web parts.
    /// </summary>
    public class WPUtility
    {
        /// <summary>
        /// Sets the drop down box value to the one specified.
        /// </summary>
        /// <param name="vddlDropdownList">DropDownList.</param>
        /// <param name="vstrValue">Value to set  in the DropDownList.</param>
        public static void SetDropDownSelectedValue(DropDownList vddlDropdownList, string vstrValue)
        {
            // The match ignores case and the first matching item wins. If nothing matches, the
            // current selection is left as it is. A null vstrValue throws.
            int count;
            string strItemValue;

            vstrValue = vstrValue.ToLower();
            ListItemCollection objItems = vddlDropdownList.Items;
            count = objItems.Count;
            for (int i = 0; i < count; i++)
            {
                // Each item value goes through NullToString with an empty default before it is
                // lowered and compared.
                strItemValue = Conversion.NullToString(objItems[i].Value, string.Empty).ToLower();
                if (strItemValue == vstrValue)
                {
                    // Clears first because a DropDownList that renders with more than one selected
                    // item throws.
                    vddlDropdownList.ClearSelection();
                    objItems[i].Selected = true;
                    break;

                }
            }
        }

        /// <summary>
        /// Gets the field item for the given item ID.
        /// </summary>
        /// <param name="vstrUrl">The URL.</param>
        /// <param name="vstrListTitle">The Listtitle.</param>
        /// <param name="vstrFieldTitle">The field title.</param>
        /// <param name="vintItemID">The item ID.</param>
        /// <returns>The value of the field item as a string.</returns>
        public static string GetFieldItem(string vstrUrl, string vstrListTitle, string vstrFieldTitle, int vintItemID)
        {
            // Returns null when the site, list, field or item is not found. A matching item whose
            // field is empty throws on ToString.
            SPField vobjField = GetField(vstrUrl, vstrListTitle, vstrFieldTitle);
            if (vobjField != null)
            {
                // Scans every item in list order, so the cost grows with the size of the list.
                foreach (SPListItem vobjItem in vobjField.ParentList.Items)
                {
                    if (vobjItem.ID == vintItemID)
                        return vobjItem[vobjField.InternalName].ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a field for a list in a web site.
        /// </summary>
        /// <param name="vstrUrl">The URL.</param>
        /// <param name="vstrListTitle">The Listtitle.</param>
        /// <param name="vstrFieldTitle">The field title.</param>
        /// <returns>Returns a SPField object.</returns>
        public static SPField GetField(string vstrUrl, string vstrListTitle, string vstrFieldTitle)
        {
            // Matches the field by display Title, with case, and returns the first match.
            SPList vobjList = GetList(vstrUrl, vstrListTitle);
            if (vobjList != null)
            {
                for (int i = 0; i < vobjList.Fields.Count; i++)
                {
                    if (vobjList.Fields[i].Title == vstrFieldTitle)
                    {
                        return vobjList.Fields[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a list from a given URL (WebSite).
        /// </summary>
        /// <param name="vstrUrl">The URL.</param>
        /// <param name="vstrListTitle">The Listtitle.</param>
        /// <returns>Returns a SPList object.</returns>
        public static SPList GetList(string vstrUrl, string vstrListTitle)
        {
            // The web stays open: the list handed out works on it, and its caller owns it
            SPWeb vobjWeb = GetWebSite(vstrUrl);
            if (vobjWeb != null)
            {
                // The title match here is exact and keeps case, unlike ListExists, which ignores
                // case.
                for (int i = 0; i < vobjWeb.Lists.Count; i++)
                {
                    if (vobjWeb.Lists[i].Title == vstrListTitle)
                    {
                        return vobjWeb.Lists[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a web site from a given URL.
        /// </summary>
        /// <param name="vstrUrl">The URL.</param>
        /// <returns>Returns a SPWeb object.</returns>
        public static SPWeb GetWebSite(string vstrUrl)
        {
            // The site stays open: the web handed out works on it, and its caller owns it
            SPSite vobjSite = GetSiteCollection(vstrUrl);
            // OpenWeb without arguments opens the web the URL points to, which is not necessarily
            // the root web.
            if (vobjSite != null)
                return vobjSite.OpenWeb();
            else
                return null;
        }

        /// <summary>
        /// Gets the site collection from a given URL.
        /// </summary>
        /// <param name="vstrUrl">The URL.</param>
        /// <returns></returns>
        public static SPSite GetSiteCollection(string vstrUrl)
        {
            // Any exception while opening the URL gives null instead of propagating.
            try
            {
                return new SPSite(vstrUrl);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Queries a single value from a list with a simple predicate equating to a single column.
        /// </summary>
        /// <param name="vuidSiteID">Site ID of the site containing the list to lookup against</param>
        /// <param name="vstrListName">The list name to lookup</param>
        /// <param name="vstrLookupFieldDisplayName">The column in which to query against (Can be either the Title 
        ///     column or a strict multi-column value e.g. Value1; Value2;)</param>
        /// <param name="vobjLookupFieldValue">The value used to equal the lookup column</param>
        /// <param name="vblnLookupValueIsMultiColumnValue">Specify <b>true</b> if the lookup can use multi-column values,
        ///     otherwise <b>false</b>.</param>
        /// <param name="vstrReturnFieldDisplayName">The column name for the return value.</param>
        /// <param name="vobjIfNotFound">The value to return if the lookup results in no matches.</param>
        /// <returns>The lookup value for the given lookup field and value</returns>
        public static object LookupListValue(Guid vuidSiteID, string vstrListName, string vstrLookupFieldDisplayName, 
            object vobjLookupFieldValue, bool vblnLookupValueIsMultiColumnValue, string vstrReturnFieldDisplayName,
            object vobjIfNotFound)
        {
            // Both field display names must exist, or GetFieldUID throws ApplicationException
            // before any item is read. An unknown list title makes the Lists indexer throw.
            using (SPSite vsptSite = new SPSite(vuidSiteID))
            {
                using (SPWeb vsptWeb = vsptSite.RootWeb)
                {
                    SPList vsptList = vsptWeb.Lists[vstrListName];
                    Guid vuidLookupFieldID = GetFieldUID(vsptList, vstrLookupFieldDisplayName);
                    Guid vuidReturnFieldID = GetFieldUID(vsptList, vstrReturnFieldDisplayName);

                    SPFieldMultiColumnValue vsptMultiColumnLookup = null;

                    //Cycle through the items in the list looking for a match
                    foreach (SPListItem vsptListItem in vsptList.Items)
                    {
                        // An item whose lookup column is empty cannot match
                        if (vsptListItem[vuidLookupFieldID] == null)
                        {
                            continue;
                        }

                        if (vblnLookupValueIsMultiColumnValue)
                        {
                            // The stored value is split into its ";#"-separated parts. For
                            // example, a stored ";#A;#B;#" matches a lookup value whose ToString
                            // is "B".
                            vsptMultiColumnLookup = new SPFieldMultiColumnValue(vsptListItem[vuidLookupFieldID].ToString());
                            for (int vintCounter = 0; vintCounter < vsptMultiColumnLookup.Count; vintCounter++)
                            {
                                // The first matching item in list order decides the result.
                                if (vsptMultiColumnLookup[vintCounter].Equals(vobjLookupFieldValue.ToString()))
                                    return vsptListItem[vuidReturnFieldID];
                            }
                        }
                        else
                        {
                            // Uses object Equals, so the types must agree. A boxed int 5 does not
                            // equal a stored double 5.0.
                            if (vsptListItem[vuidLookupFieldID].Equals(vobjLookupFieldValue))
                                return vsptListItem[vuidReturnFieldID];
                        }
                    }

                    //------------------------------------------------------------------
                    // If we get here, we didn't find a match, so return the default value
                    //------------------------------------------------------------------
                    return vobjIfNotFound;
                }
            }
        }

        /// <summary>
        /// Gets the field's value from the first item in a specified list.
        /// </summary>
        /// <param name="vobjWeb">The SPWeb object to find the list in.</param>
        /// <param name="vstrListName">The name of the list to find.</param>
        /// <param name="vstrFieldDisplayName">The name of the field that contains the value.</param>
        /// <param name="vobjDefaultValue">The value to return if nothing is found.</param>
        /// <returns>The value for the field (null or a value).</returns>
        public static object GetListFieldValue(SPWeb vobjWeb, string vstrListName, string vstrFieldDisplayName, object vobjDefaultValue)
        {
            // The default is returned only when the list is missing or has no items. When the
            // first item has an empty field, that null is returned instead.
            if (ListExists(vobjWeb, vstrListName))
            {
                SPList vsptList = vobjWeb.Lists[vstrListName];
                // Runs before the item count is checked, so an unknown field throws even when the
                // list is empty.
                Guid vuidFieldID = GetFieldUID(vsptList, vstrFieldDisplayName);
                if (vsptList.Items.Count > 0)
                {
                    return vsptList.Items[0][vuidFieldID];
                }
                else
                {
                    return vobjDefaultValue;
                }
            }
            else
            {
                return vobjDefaultValue;
            }
        }

        /// <summary>
        /// Gets the internal field name given the field's display name.
        /// </summary>
        /// <param name="vobjList">The SPList object that contains the field.</param>
        /// <param name="vstrFieldDisplayName">The name of the field (Display Name).</param>
        /// <returns>The internal field name.</returns>
        public static string GetInternalFieldName(SPList vobjList, string vstrFieldDisplayName)
        {
            // Throws ApplicationException instead of returning null when the field is not in the
            // list.
            if (vobjList.Fields.ContainsField(vstrFieldDisplayName))
            {
                return vobjList.Fields.GetField(vstrFieldDisplayName).InternalName;
            }
            else
            {
                throw new ApplicationException("The Display Field Name '" + vstrFieldDisplayName + "' does not exist in list.");
            }
        }

        /// <summary>
        /// Gets the field UID given the field's display name.
        /// </summary>
        /// <param name="vobjList">The SPList object that contains the field.</param>
        /// <param name="vstrFieldDisplayName">The name of the field (Display Name).</param>
        /// <returns>The UID of the field.</returns>
        public static Guid GetFieldUID(SPList vobjList, string vstrFieldDisplayName)
        {
            if (vobjList.Fields.ContainsField(vstrFieldDisplayName))
            {
                return vobjList.Fields.GetField(vstrFieldDisplayName).Id;
            }
            else
            {
                throw new ApplicationException("The Display Field Name '" + vstrFieldDisplayName + "' does not exist in list.");
            }
        }

        /// <summary>
        /// Indicates whether or no a given list exists in the web.
        /// </summary>
        /// <param name="vobjWeb">The SPWeb object to look for the list in.</param>
        /// <param name="vstrListTitle">The list title.</param>
        /// <returns>A value indicating whether or no the list exists.</returns>
        public static bool ListExists(SPWeb vobjWeb, string vstrListTitle)
        {
            // Both sides are lowered with the current culture, so the match ignores case. A null
            // title throws.
            vstrListTitle = vstrListTitle.ToLower();
            foreach (SPList item in vobjWeb.Lists)
            {
                if (item.Title.ToLower() == vstrListTitle)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Hide the title field of a list.
        /// </summary>
        /// <param name="vobjList">The SPList to hide the Title field in.</param>
        public static void HideTitleField(SPList vobjList)
        {
            // Title is made optional as well as hidden, so items can still be saved without it.
            // The field Update and then the list Update store the changes.
            vobjList.Fields["Title"].Hidden = true;
            vobjList.Fields["Title"].ShowInDisplayForm = false;
            vobjList.Fields["Title"].ShowInEditForm = false;
            vobjList.Fields["Title"].ShowInNewForm = false;
            vobjList.Fields["Title"].ShowInVersionHistory = false;
            vobjList.Fields["Title"].ShowInViewForms = false;
            vobjList.Fields["Title"].ShowInListSettings = false;
            vobjList.Fields["Title"].Required = false;
            vobjList.Fields["Title"].Update();
            vobjList.Update();
        }

        /// <summary>
        /// Creates a button control.
        /// </summary>
        public static Button CreateButton(string vstrControlID, string vstrButtonText)
        {
            Button vobjBTN = new Button();
            vobjBTN.ID = vstrControlID;
            vobjBTN.Text = vstrButtonText;
            return vobjBTN;
        }

        /// <summary>
        /// Creates a link button control.
        /// </summary>
        public static LinkButton CreateLinkButton(string vstrControlID, string vstrButtonText)
        {
            LinkButton vobjBTN = new LinkButton();
            vobjBTN.ID = vstrControlID;
            vobjBTN.Text = vstrButtonText;
            return vobjBTN;
        }

        /// <summary>
        /// Creates a datetime control.
        /// </summary>
        public static DateTimeControl CreateDateTimeControl(string vstrControlID, bool vblnDateOnly)
        {
            DateTimeControl vobjDatePicker = new DateTimeControl();
            vobjDatePicker.ID = vstrControlID;
            vobjDatePicker.DateOnly = vblnDateOnly;
            return vobjDatePicker;
        }

        /// <summary>
        /// Creates a tree view control.
        /// </summary>
        public static TreeView CreateTreeView(string vstrControlID)
        {
            TreeView vobjTree = new TreeView();
            vobjTree.ID = vstrControlID;
            return vobjTree;
        }

        /// <summary>
        /// Creates a drop-down list.
        /// </summary>
        public static DropDownList CreateDropDownBox(string vstrControlID)
        {
            DropDownList vobjDDL = new DropDownList();
            vobjDDL.ID = vstrControlID;
            // View state keeps the items across postbacks when they are added only on the first
            // load.
            vobjDDL.EnableViewState = true;
            return vobjDDL;
        }

        /// <summary>
        /// Creates a text box control.
        /// </summary>
        public static InputFormTextBox CreateTextBox(string vstrControlID)
        {
            InputFormTextBox vobjTextBox = new InputFormTextBox();
            vobjTextBox.ID = vstrControlID;
            return vobjTextBox;
        }

        /// <summary>
        /// Creates a rich-text textbox control.
        /// </summary>
        public static InputFormTextBox CreateRichTextBox(string vstrControlID, SPRichTextMode venmSPRichTextMode, int vintRows)
        {
            InputFormTextBox vobjRichTextBox = new InputFormTextBox();
            vobjRichTextBox.ID = vstrControlID;
            vobjRichTextBox.RichText = true;
            vobjRichTextBox.RichTextMode = venmSPRichTextMode;
            vobjRichTextBox.Rows = vintRows;
            vobjRichTextBox.TextMode = TextBoxMode.MultiLine;
            vobjRichTextBox.Wrap = true;
            return vobjRichTextBox;
        }

        /// <summary>
        /// Creates a rich-text textbox control.
        /// </summary>
        public static InputFormTextBox CreateRichTextBox(string vstrControlID, int vintRows)
        {
            // Defaults to full HTML editing.
            return CreateRichTextBox(vstrControlID, SPRichTextMode.FullHtml, vintRows);
        }

        /// <summary>
        /// Creates a rich-text textbox control.
        /// </summary>
        public static InputFormTextBox CreateRichTextBox(string vstrControlID)
        {
            // Defaults to full HTML editing with 6 rows.
            return CreateRichTextBox(vstrControlID, SPRichTextMode.FullHtml, 6);
        }

        /// <summary>
        /// Creates a check box control.
        /// </summary>
        public static InputFormCheckBox CreateCheckBox(string vstrControlID)
        {
            InputFormCheckBox vobjCheckBox = new InputFormCheckBox();
            vobjCheckBox.ID = vstrControlID;
            return vobjCheckBox;
        }

        /// <summary>
        /// Creates a checkbox using the standard class.
        /// </summary>
        public static CheckBox CreateCheckBoxStandard(string vstrControlID)
        {
            CheckBox vobjCheckBox = new CheckBox();
            vobjCheckBox.ID = vstrControlID;
            return vobjCheckBox;
        }

        /// <summary>
        /// Creates a label control.
        /// </summary>
        public static Label CreateLabel(string vstrControlID, string vstrLabel)
        {
            Label vobjLabel = new Label();
            vobjLabel.ID = vstrControlID;
            vobjLabel.Text = vstrLabel;
            return vobjLabel;
        }

        /// <summary>
        /// Creates a hyper-link control.
        /// </summary>
        public static HyperLink CreateHyperLink(string vstrControlID, string vstrLabel, string vstrNavigationUrl)
        {
            HyperLink vobjHyperLink = new HyperLink();
            vobjHyperLink.ID = vstrControlID;
            vobjHyperLink.Text = vstrLabel;
            vobjHyperLink.NavigateUrl = vstrNavigationUrl;
            return vobjHyperLink;
        }

        /// <summary>
        /// Creates a HTML image.
        /// </summary>
        public static HtmlImage CreateImage(string vstrSrcUrl, int vintWidth, int vintHeight)
        {
            HtmlImage vobjImage = new HtmlImage();
            vobjImage.Src = vstrSrcUrl;
            vobjImage.Attributes.Add("width", vintWidth.ToString());
            vobjImage.Attributes.Add("height", vintHeight.ToString());
            // An empty alt marks the image as decorative.
            vobjImage.Alt = "";
            return vobjImage;
        }

        /// <summary>
        /// Creates a blank HTML image.
        /// </summary>
        public static HtmlImage CreateBlankImage(int vintWidth, int vintHeight)
        {
            return CreateImage("/_layouts/images/blank.gif", vintWidth, vintHeight);
        }

        /// <summary>
        /// Creates a literal control.
        /// </summary>
        public static Literal CreateLiteral(string vstrText)
        {
            Literal vobjLit = new Literal();
            vobjLit.Text = vstrText;
            return vobjLit;
        }

        /// <summary>
        /// Creates a required-field validator control.
        /// </summary>
        public static RequiredFieldValidator CreateRequiredFieldValidator(string vstrControlID, string vstrControlToValidateID, string vstrFieldName)
        {
            RequiredFieldValidator vobjvld = new RequiredFieldValidator();
            vobjvld.ID = vstrControlID;
            vobjvld.ControlToValidate = vstrControlToValidateID;
            // Dynamic display takes up space only while the error message is shown.
            vobjvld.Display = ValidatorDisplay.Dynamic;
            vobjvld.ForeColor = Color.Red;
            vobjvld.ErrorMessage = "You must specify a value for this required field.";
            return vobjvld;
        }

        /// <summary>
        /// Creates a table.
        /// </summary>
        public static Table CreateTable(string vstrControlID, int vintRows, int vintColumns)
        {
            // Builds vintRows × vintColumns empty cells. For example, 2 and 3 give 6 cells, and
            // zero rows give an empty table.
            Table vobjTBL = new Table();
            vobjTBL.ID = vstrControlID;
            vobjTBL.CssClass = "ms-formtable";
            vobjTBL.Attributes.Add("cellspacing", "0");
            vobjTBL.Attributes.Add("cellpadding", "0");
            vobjTBL.Attributes.Add("border", "0");
            vobjTBL.Attributes.Add("width", "100%");

            // Create rows and columns
            for (int i = 0; i < vintRows; i++)
            {
                TableRow objRow = new TableRow();

                for (int j = 0; j < vintColumns; j++)
                {
                    objRow.Cells.Add(new TableCell());
                }

                vobjTBL.Rows.Add(objRow);
            }

            return vobjTBL;
        }

        /// <summary>
        /// Creates a form section table.
        /// </summary>
        public static Table CreateFormSection(string vstrControlID, int vintRows)
        {
            // Each row has a label cell at index 0 and a body cell at index 1.
            Table vobjTBL = CreateTable(vstrControlID, vintRows, 2);

            for (int i = 0; i < vintRows; i++)
            {
                vobjTBL.Rows[i].Cells[0].CssClass = "ms-formlabel";
                vobjTBL.Rows[i].Cells[0].Attributes.Add("valign", "top");
                vobjTBL.Rows[i].Cells[1].CssClass = "ms-formbody";
                vobjTBL.Rows[i].Cells[1].Attributes.Add("valign", "top");
            }

            return vobjTBL;
        }

        /// <summary>
        /// Creates the form section end.
        /// </summary>
        public static Table CreateFormSectionEnd(string vstrControlID)
        {
            Table vobjTBL = CreateTable(vstrControlID, 1, 1);
            vobjTBL.Attributes.Add("cellspacing", "0");
            vobjTBL.Attributes.Add("cellpadding", "0");
            vobjTBL.Attributes.Add("width", "100%");
            // The single cell draws the form line and holds a 1×1 blank image.
            vobjTBL.Rows[0].Cells[0].Attributes.Add("class", "ms-formline");
            vobjTBL.Rows[0].Cells[0].Controls.Add(CreateImage("/_layouts/images/blank.gif", 1, 1));
            return vobjTBL;
        }

        /// <summary>
        /// Creates a table that will hold buttons.
        /// </summary>
        public static Table CreateButtonSection(string vstrControlID)
        {
            Table vobjTBL = CreateTable(vstrControlID, 1, 1);
            vobjTBL.Rows[0].Cells[0].Attributes.Add("align", "right");
            return vobjTBL;
        }

        /// <summary>
        /// Creates a table styled by the SettingsMenu documented in the AppMan Help.
        /// </summary>
        /// <param name="vstrControlID"></param>
        /// <param name="vintRows"></param>
        /// <param name="vintColumns"></param>
        /// <returns></returns>
        public static Table CreateSettingsMenuTable(string vstrControlID, int vintRows, int vintColumns)
        {
            Table vobjSection = CreateTable(vstrControlID, vintRows, vintColumns);
            vobjSection.CssClass = "ms-propertysheet";
            vobjSection.CellSpacing = 2;
            vobjSection.CellPadding = 1;
            vobjSection.BorderWidth = 0;
            vobjSection.Attributes.Add("style", "height:100%;");

            foreach (TableRow objRow in vobjSection.Rows)
            {
                foreach (TableCell objCell in objRow.Cells)
                {
                    // Integer division: 3 columns get 33% each, which is 99% in total. With 0
                    // columns the rows have no cells, so this line never runs.
                    objCell.Attributes.Add("style", "vertical-align:top;width:" + (100 / vintColumns).ToString() + "%;");
                }
            }

            return vobjSection;
        }

        /// <summary>
        /// Creates a table subsection styled by the SettingsMenu documented in the AppMan Help.
        /// </summary>
        /// <param name="vstrControlID"></param>
        /// <param name="vstrTitle"></param>
        /// <param name="vintRows"></param>
        /// <param name="rtblSubSectionTable">Returns the actual SubSection table to be populated.</param>
        /// <returns></returns>
        public static Table CreateSettingsMenuSection(string vstrControlID, string vstrTitle, int vintRows, ref Table rtblSubSectionTable)
        {
            // The four rows are, in order, title, divider, subsection host and bottom spacer. The
            // row indexes below depend on this order.
            Table vobjSection = CreateTable(vstrControlID, 4, 1);
            vobjSection.BorderWidth = 0;
            vobjSection.CellSpacing = 2;
            vobjSection.CellPadding = 2;
            vobjSection.CssClass = "ms-propertysheet";
            vobjSection.Attributes.Add("style", "width: 100%");

            //Section Title
            vobjSection.Rows[0].Cells[0].Wrap = false;
            vobjSection.Rows[0].Cells[0].CssClass = "ms-linksectionheader";
            vobjSection.Rows[0].Cells[0].Attributes.Add("style", "padding: 4px;");
            vobjSection.Rows[0].Cells[0].Attributes.Add("width", "100%");
            vobjSection.Rows[0].Cells[0].Controls.Add(WPUtility.CreateLiteral("<H3 class='ms-standardheader'>" + vstrTitle + "</H3>"));

            //Divider
            vobjSection.Rows[1].Cells[0].Attributes.Add("height", "1px");
            vobjSection.Rows[1].Cells[0].Controls.Add(WPUtility.CreateBlankImage(1, 1));

            //SubSection Table
            vobjSection.Rows[2].Cells[0].Attributes.Add("width", "100%");
            vobjSection.Rows[2].Cells[0].Attributes.Add("style", "padding: 0px 4px 4px 4px;");
            // Spans 2 even though the section table has one column per row.
            vobjSection.Rows[2].Cells[0].ColumnSpan = 2;

            //Create Rows
            Table vobjSubSection = WPUtility.CreateTable(vstrControlID + "_SubSection", vintRows, 2);
            vobjSubSection.CellPadding = 0;
            vobjSubSection.CellSpacing = 0;
            vobjSubSection.BorderWidth = 0;

            //Sub Section Rows Layout
            foreach (TableRow vobjRow in vobjSubSection.Rows)
            {
                // Cell 0 holds a 5×5 bullet image. Cell 1 is left empty for the caller's content.
                vobjRow.Cells[0].VerticalAlign = VerticalAlign.Top;
                vobjRow.Cells[0].Wrap = false;
                vobjRow.Cells[0].CssClass = "ms-descriptiontext";
                vobjRow.Cells[0].Attributes.Add("width", "8px");
                vobjRow.Cells[0].Attributes.Add("style", "padding-top:5px;");
                vobjRow.Cells[0].Controls.Add(WPUtility.CreateImage("/_layouts/images/setrect.gif", 5, 5));
                vobjRow.Cells[0].Controls.Add(WPUtility.CreateLiteral("&nbsp;"));
                vobjRow.Cells[1].VerticalAlign = VerticalAlign.Top;
                vobjRow.Cells[1].CssClass = "ms-descriptiontext";
                vobjRow.Cells[1].Attributes.Add("style", "padding-top:7px;padding-left: 3px;");
            }

            //Add to the overall settings menu
            vobjSection.Rows[2].Cells[0].Controls.Add(vobjSubSection);
            // Overwrites whatever was passed in, so the caller fills cell 1 of each row through
            // this reference.
            rtblSubSectionTable = vobjSubSection;

            //Pack a blank line at the end to make it look good
            vobjSection.Rows[3].Cells[0].Attributes.Add("height", "15px");
            // A 15px spacer that matches the height set on the row.
            vobjSection.Rows[3].Cells[0].Controls.Add(WPUtility.CreateBlankImage(1, 15));

            return vobjSection;
        }
    }
}
