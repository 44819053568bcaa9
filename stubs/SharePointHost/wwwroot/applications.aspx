<%@ Page Language="C#" %>
<%-- Stand-in for Central Administration's Application Management page: the links the parts' custom actions add. --%>
<html>
<head><title>Application Management</title></head>
<body>
    <h1>Central Administration</h1>
    <h2>SelvoBex Licenses</h2>
    <ul>
        <li><a href="/_layouts/15/Landetor.SPF.LicenseManager/SelvoBex.aspx">Manage SelvoBex product licenses</a></li>
        <li><a href="/_layouts/15/Landetor.SPF.LicenseManager/NotificationSettingsItem.aspx">License expiry notification settings</a></li>
    </ul>
    <h2>Project Server Snapshots</h2>
    <ul>
        <li><a href="/_admin/Landetor.PS.Snapshots/ProductRegistration.aspx">Product registration</a></li>
    </ul>
    <h2>Monitoring</h2>
    <ul>
        <li><a href="/_admin/ServiceJobDefinitions.aspx">Review job definitions</a></li>
    </ul>
</body>
</html>
