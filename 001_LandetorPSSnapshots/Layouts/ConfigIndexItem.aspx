<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigIndexItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Index</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Index</h2>
<input type="hidden" id="hdnSnapshotIndexUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotIndex" runat="server" Title="Index" Description="An index on the dataset's target table.">
  <Template_InputFormControls>
    <SharePoint:InputFormControl ID="ifcName" runat="server" LabelText="Name">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtName" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldNameRequired" runat="server" ControlToValidate="txtName" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcType" runat="server" LabelText="Type">
      <Template_Control>
        <asp:DropDownList ID="ddlType" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcIsUnique" runat="server" LabelText="Unique">
      <Template_Control>
        <asp:CheckBox ID="chkIsUnique" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcFieldNames" runat="server" LabelText="Field names (one a line)">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtFieldNames" runat="server" TextMode="MultiLine" Rows="4" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldFieldNamesRequired" runat="server" ControlToValidate="txtFieldNames" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcViolationErrorMessage" runat="server" LabelText="Message when violated">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtViolationErrormessage" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldViolationErrormessageRequired" runat="server" ControlToValidate="txtViolationErrormessage" ErrorMessage="You must specify a value for this required field." />
      </Template_Control>
    </SharePoint:InputFormControl>
  </Template_InputFormControls>
</SharePoint:InputFormSection>
<asp:Label ID="lblInProgressDisabled" runat="server" Text="A snapshot is in progress: changes are disabled until it ends." />
<SharePoint:ButtonSection ID="btnSection" runat="server">
  <Template_Buttons>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="btnEnable" runat="server" Text="Enable" OnClick="btnEnable_Click" CausesValidation="false" />
    <asp:Button ID="btnDisable" runat="server" Text="Disable" OnClick="btnDisable_Click" CausesValidation="false" />
    <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" CausesValidation="false" UseSubmitBehavior="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" UseSubmitBehavior="false" />
  </Template_Buttons>
</SharePoint:ButtonSection>
</form>
</body>
</html>
