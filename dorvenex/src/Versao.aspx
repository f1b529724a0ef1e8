<%@ Page language="c#" Codebehind="Versao.aspx.cs" AutoEventWireup="false" Inherits="dorvenex.versao" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>dorvenex - Versão</title>
	</HEAD>
	<body>
		<form id="frmVersao" method="post" runat="server">
			<asp:Label id="lblTitulo" runat="server">dorvenex</asp:Label><br>
			<asp:Label id="lblVersao" runat="server">Versão</asp:Label>
			<asp:Label id="lblNumVersao" runat="server"></asp:Label>
		</form>
	</body>
</HTML>
