<%@ WebService Language="C#" Class="WebService.SearchService" %>
