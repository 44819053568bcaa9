<%@ Page Language="C#" AutoEventWireup="false" Inherits="Landetor.PS.Snapshots.Layouts.ConfigScheduleItem, Landetor.PS.Snapshots" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Schedule</title></head>
<body>
<form id="form1" runat="server">
<h2>Project Server Snapshots - Schedule</h2>
<input type="hidden" id="hdnSnapshotScheduleUID" runat="server" />
<SharePoint:InputFormSection ID="ifsSnapshotSchedule" runat="server" Title="Schedule" Description="When the snapshots of the templates on this schedule are taken.">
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
    <SharePoint:InputFormControl ID="ifcNextRunDateTime" runat="server" LabelText="Next run">
      <Template_Control>
        <SharePoint:DateTimeControl ID="dtmNextRunDateTime" runat="server" />
        <asp:CompareValidator ID="vldNextRunDateTime" runat="server" ControlToValidate="dtmNextRunDateTime" Operator="DataTypeCheck" Type="Date" ErrorMessage="Enter a valid date." />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcFrequencyUnit" runat="server" LabelText="Frequency">
      <Template_Control>
        <asp:DropDownList ID="ddlFrequencyUnit" runat="server" />
      </Template_Control>
    </SharePoint:InputFormControl>
    <SharePoint:InputFormControl ID="ifcFrequencyValue" runat="server" LabelText="Every">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="txtFrequencyValue" runat="server" />
        <SharePoint:InputFormRequiredFieldValidator ID="vldFrequencyValue" runat="server" ControlToValidate="txtFrequencyValue" ErrorMessage="You must specify a value for this required field." />
        <SharePoint:InputFormRangeValidator ID="vldFrequencyValueTypeCheck" runat="server" ControlToValidate="txtFrequencyValue" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Enter a whole number." />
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
