<%@ Page Language="C#" %>
<%-- Stand-in for the content site's Site Settings page: the links the parts' custom actions add. --%>
<html>
<head><title>Site Settings</title></head>
<body>
    <h1>Site Settings</h1>
    <h2>Project Server Snapshots</h2>
    <ul>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigConnection.aspx">Configuration database connection</a></li>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigCredentialsList.aspx">Managed accounts</a></li>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigDataSourceList.aspx">Data sources</a></li>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigStorageList.aspx">Storage databases</a></li>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigScheduleList.aspx">Schedules</a></li>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigTemplatesList.aspx">Templates</a></li>
        <li><a href="/_layouts/15/Landetor.PS.Snapshots/ConfigInstanceList.aspx">Snapshot instances</a></li>
    </ul>
</body>
</html>
