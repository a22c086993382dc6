<%@ WebService Language="C#" Class="Melnotro.DxpAppServer.DataAcquisition.DataAcquisitionService, Melnotro.DxpAppServer.DataAcquisition" %>
