<%@ Application Inherits="HeaderFooter.MvcApplication" Language="C#" %>
