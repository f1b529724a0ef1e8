<%@ Page language="c#" Codebehind="erroiaw.aspx.cs" AutoEventWireup="false" Inherits="dorvenex.Erroiaw" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>dorvenex - Erro</title>
	</HEAD>
	<body>
		<form id="frmErro" method="post" runat="server">
			<table>
				<tr><td>Página:</td><td><asp:Label id="lblPagina" runat="server"></asp:Label></td></tr>
				<tr><td>Rotina:</td><td><asp:Label id="lblRotina" runat="server"></asp:Label></td></tr>
				<tr><td>Origem:</td><td><asp:Label id="lblSource" runat="server"></asp:Label></td></tr>
				<tr><td>Mensagem:</td><td><asp:Label id="lblMensagem" runat="server"></asp:Label></td></tr>
			</table>
		</form>
	</body>
</HTML>
