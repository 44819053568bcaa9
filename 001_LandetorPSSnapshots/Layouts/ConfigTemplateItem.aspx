<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigTemplateItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Template</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Template</h2>
<input type="hidden" id="hdnSnapshotTemplateUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotTemplate" runat="server" Title="Template" Description="The datasets taken together, on a schedule, into a storage database.">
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
    <SharePoint:InputFormControl ID="ifcStorageDatabase" runat="server" LabelText="Storage database">
      <Template_Control>
        <asp:DropDownList ID="ddlSnapshotStorage" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSnapshotStorageRequired" runat="server" ControlToValidate="ddlSnapshotStorage" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcSnapshotSchedule" runat="server" LabelText="Schedule">
      <Template_Control>
        <asp:DropDownList ID="ddlSnapshotSchedule" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldSnapshotScheduleRequired" runat="server" ControlToValidate="ddlSnapshotSchedule" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcNumberOfSnapshotsToKeep" runat="server" LabelText="Number of snapshots to keep">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtNumberOfSnapshotsToKeep" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldNumberOfSnapshotsToKeepRequired" runat="server" ControlToValidate="txtNumberOfSnapshotsToKeep" ErrorMessage="You must specify a value for this required field." />
        <SharePoint:InputFormRangeValidator ID="vldNumberOfSnapshotsToKeepTypeCheck" runat="server" ControlToValidate="txtNumberOfSnapshotsToKeep" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Enter a whole number." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcRemoveOldSnapshotsBeforeProcessing" runat="server" LabelText="Remove old snapshots">
      <Template_Control>
        <asp:DropDownList ID="ddlRemoveOldSnapshotsBeforeProcessing" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcInstancesToScheduleIntoTheFuture" runat="server" LabelText="Instances to schedule ahead">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtInstancesToScheduleIntoTheFuture" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldInstancesToScheduleIntoTheFutureRequired" runat="server" ControlToValidate="txtInstancesToScheduleIntoTheFuture" ErrorMessage="You must specify a value for this required field." />
        <SharePoint:InputFormRangeValidator ID="vldInstancesToScheduleIntoTheFutureTypeCheck" runat="server" ControlToValidate="txtInstancesToScheduleIntoTheFuture" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Enter a whole number." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcAllowPartialUpdates" runat="server" LabelText="Allow partial updates">
      <Template_Control>
        <asp:CheckBox ID="chkAllowPartialUpdates" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcAllowReRunAndOverWriteLastSnapshot" runat="server" LabelText="Allow re-run over the last snapshot">
      <Template_Control>
        <asp:CheckBox ID="chkAllowReRunAndOverWriteLastSnapshot" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcAllowrenamingInstance" runat="server" LabelText="Allow renaming instances">
      <Template_Control>
        <asp:CheckBox ID="chkAllowRenamingInstances" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcAllowReschedulingInstance" runat="server" LabelText="Allow rescheduling instances">
      <Template_Control>
        <asp:CheckBox ID="chkAllowReschedulingInstance" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcInstanceDeletionType" runat="server" LabelText="Instance deletion">
      <Template_Control>
        <asp:DropDownList ID="ddlInstanceDeletionType" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<h3>Datasets</h3>
<table><tr><th>Name</th><th>Enabled</th><th>Description</th><th>Data source</th><th>Target table</th></tr>
<asp:Repeater ID="rptDatasets" runat="server">
  <ItemTemplate><tr>
    <td><asp:HyperLink ID="hlkName" runat="server" /></td>
    <td><asp:Label ID="lblEnabled" runat="server" /></td>
    <td><asp:Label ID="lblDescription" runat="server" /></td>
    <td><asp:Label ID="lblDataSource" runat="server" /></td>
    <td><asp:Label ID="lblTargetTableName" runat="server" /></td>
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
    <asp:Button ID="btnAddDataSet" runat="server" Text="Add Dataset" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
