<%@ Control Language="C#" AutoEventWireup="true" Inherits="Landetor.SPF.Fields.Counter.CONTROLTEMPLATES.CounterFieldEditorControl, Landetor.SPF.Fields.Counter" %>
<%@ Register TagPrefix="wssuc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<wssuc:InputFormSection runat="server" Title="Counter" Description="New items are numbered from the chosen seed.">
    <Template_InputFormControls>
        <wssuc:InputFormControl runat="server" LabelText="Seed scope:">
            <Template_Control>
                <asp:DropDownList ID="ddlScope" runat="server" onchange="CounterLoadSeeds()" />
            </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl runat="server" LabelText="Seed:">
            <Template_Control>
                <%-- Filled from the service's GetSeedsForScope; OnSaveChange reads Request.Form["ddlSeed"] (the seed name). --%>
                <select name="ddlSeed" id="ddlSeed"></select>
                <a href="#" onclick="return CounterManageSeeds()">Manage seeds</a>
            </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl runat="server" LabelText="Users may change the number:">
            <Template_Control>
                <asp:CheckBox ID="chkUserEditable" runat="server" />
            </Template_Control>
        </wssuc:InputFormControl>
    </Template_InputFormControls>
</wssuc:InputFormSection>
<asp:HiddenField ID="hdnSiteUrl" runat="server" />
<asp:HiddenField ID="hdnWebUrl" runat="server" />
<asp:HiddenField ID="hdnSiteGuid" runat="server" />
<asp:HiddenField ID="hdnWebGuid" runat="server" />
<asp:HiddenField ID="hdnListGuid" runat="server" />
<asp:HiddenField ID="hdnFieldName" runat="server" />
<asp:HiddenField ID="hdnSeedName" runat="server" />
<script type="text/javascript">
    function CounterValue(strId) { return document.getElementById(strId).value; }

    // Fills ddlSeed with the seeds of the chosen scope (value = seed name) and selects the field's seed.
    function CounterLoadSeeds() {
        var objRequest = new XMLHttpRequest();
        objRequest.open("POST", CounterValue("<%= hdnWebUrl.ClientID %>") + "/_vti_bin/Landetor.SPF.Fields.Counter/TAFieldCounter.svc/GetSeedsForScope");
        objRequest.setRequestHeader("Content-Type", "application/json");
        objRequest.onload = function () {
            var ddlSeed = document.getElementById("ddlSeed");
            var arrSeeds = JSON.parse(objRequest.responseText) || [];
            ddlSeed.options.length = 0;
            for (var intI = 0; intI < arrSeeds.length; intI++) {
                ddlSeed.options.add(new Option(arrSeeds[intI].Name, arrSeeds[intI].Name, false, arrSeeds[intI].Name == CounterValue("<%= hdnSeedName.ClientID %>")));
            }
        };
        objRequest.send(JSON.stringify({ vobjSeedNamesRequest: {
            SiteUrl: CounterValue("<%= hdnSiteUrl.ClientID %>"), WebGuid: CounterValue("<%= hdnWebGuid.ClientID %>"),
            ListGuid: CounterValue("<%= hdnListGuid.ClientID %>"), Scope: CounterValue("<%= ddlScope.ClientID %>") } }));
    }

    // Opens SeedSettings.aspx with the query string it reads and passes back to the column page.
    function CounterManageSeeds() {
        var arrParams = [["Site", CounterValue("<%= hdnSiteUrl.ClientID %>")], ["Web", CounterValue("<%= hdnWebGuid.ClientID %>")],
            ["List", CounterValue("<%= hdnListGuid.ClientID %>")], ["Field", CounterValue("<%= hdnFieldName.ClientID %>")],
            ["UserEditable", String(document.getElementById("<%= chkUserEditable.ClientID %>").checked)],
            ["SelectedScope", CounterValue("<%= ddlScope.ClientID %>")], ["SelectedSeed", CounterValue("ddlSeed")]];
        var arrPageParams = ["FieldTypeParam", "DisplayNameParam", "DescriptionParam"];
        for (var intI = 0; intI < arrPageParams.length; intI++) {
            var objInput = document.getElementsByName(arrPageParams[intI])[0];
            arrParams.push([arrPageParams[intI], objInput ? objInput.value : ""]);
        }
        var strQuery = arrParams.map(function (arrParam) { return arrParam[0] + "=" + encodeURIComponent(arrParam[1]); }).join("&");
        window.location.href = CounterValue("<%= hdnWebUrl.ClientID %>") + "/_layouts/15/Landetor.SPF.Fields.Counter/SeedSettings.aspx?" + strQuery;
        return false;
    }

    CounterLoadSeeds();
</script>
