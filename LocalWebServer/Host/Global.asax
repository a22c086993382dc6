<%@ Application Language="C#" Inherits="Melnotro.DxpAppServer.DataAcquisition.Global" %>
