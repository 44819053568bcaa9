<%@ Page Language="C#" %>
<%@ Assembly Name="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- Stand-in for a site's start page: its lists, each with its items page and its new column page. --%>
<html>
<head><title><%= HttpUtility.HtmlEncode(SPContext.Current.Web.Title) %></title></head>
<body>
    <h1><%= HttpUtility.HtmlEncode(SPContext.Current.Web.Title) %></h1>
    <h2>Lists</h2>
    <ul>
    <% foreach (SPList objList in SPContext.Current.Web.Lists) { if (objList.Hidden) continue; %>
        <li><a href="/_layouts/15/ListItems.aspx?List=<%= objList.ID %>"><%= HttpUtility.HtmlEncode(objList.Title) %></a>
            (<a href="/_layouts/FldNewEx.aspx?List=<%= objList.ID %>">Create column</a>)</li>
    <% } %>
    </ul>
</body>
</html>
