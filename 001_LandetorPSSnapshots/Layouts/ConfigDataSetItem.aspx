<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigDataSetItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Dataset</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Dataset</h2>
<input type="hidden" id="hdnSnapshotDataSetUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotDataSet" runat="server" Title="Dataset" Description="A query on a data source whose result is copied into a table of the storage database.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcName" runat="server" LabelText="Name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldNameRequired" runat="server" ControlToValidate="txtName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDescription" runat="server" LabelText="Description">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="3" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcDataSource" runat="server" LabelText="Data source">
      <Template_Control>
        <asp:DropDownList ID="ddlDataSource" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldDataSourceRequired" runat="server" ControlToValidate="ddlDataSource" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSourceQueryString" runat="server" LabelText="Source query">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtSourceQueryString" runat="server" TextMode="MultiLine" Rows="6" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSourceQueryStringRequired" runat="server" ControlToValidate="txtSourceQueryString" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSourceQueryTimeoutMinutes" runat="server" LabelText="Query timeout (minutes)">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtSourceQueryTimeoutMinutes" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSourceQueryTimeoutMinutes" runat="server" ControlToValidate="txtSourceQueryTimeoutMinutes" ErrorMessage="You must specify a value for this required field." />
        <SharePoint:InputFormRangeValidator ID="vldSourceQueryTimeoutMinutesTypeCheck" runat="server" ControlToValidate="txtSourceQueryTimeoutMinutes" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Enter a whole number." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcTargetTableName" runat="server" LabelText="Target table name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtTargetTableName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldTargetTableNameRequired" runat="server" ControlToValidate="txtTargetTableName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcEnableBlockInsert" runat="server" LabelText="Block inserts">
      <Template_Control>
        <asp:CheckBox ID="chkEnableBlockInsert" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<h3>Indexes</h3>
<table><tr><th>Name</th><th>Enabled</th><th>Type</th><th>Unique</th><th>Fields</th></tr>
<asp:Repeater ID="rptIndexes" runat="server">
  <ItemTemplate><tr>
    <td><asp:HyperLink ID="hlkName" runat="server" /></td>
    <td><asp:Label ID="lblEnabled" runat="server" /></td>
    <td><asp:Label ID="lblType" runat="server" /></td>
    <td><asp:Label ID="lblIsUnique" runat="server" /></td>
    <td><asp:Label ID="lblFieldNames" runat="server" /></td>
  </tr></ItemTemplate>
</asp:Repeater>
</table>
<asp:Label ID="lblInProgressDisabled" runat="server" Text="A snapshot is in progress: changes are disabled until it ends." />
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="btnEnable" runat="server" Text="Enable" OnClick="btnEnable_Click" CausesValidation="false" />
    <asp:Button ID="btnDisable" runat="server" Text="Disable" OnClick="btnDisable_Click" CausesValidation="false" />
    <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnAddIndex" runat="server" Text="Add Index" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
