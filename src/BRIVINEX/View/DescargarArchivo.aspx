<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DescargarArchivo.aspx.cs" Inherits="BRIVINEX.View.DescargarArchivo" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Descargar archivo</title>
</head>
<body>
    <form id="formDescarga" runat="server">
        <span id="ErrorMessageId" runat="server"></span>
    </form>
</body>
</html>
