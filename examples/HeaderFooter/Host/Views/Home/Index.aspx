<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <title>Header and footer</title>
    <link rel="stylesheet" type="text/css" href="<%: Url.Action("GetResource", "ResourcesCommon", new { file = "DXPServerHeader.css" }) %>" />
</head>
<body>
    <%: Html.Header() %>
    <%: Html.Navigation() %>
    <%: Html.Footer() %>
</body>
</html>
