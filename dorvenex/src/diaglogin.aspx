<%@ Page language="c#" Codebehind="diaglogin.aspx.cs" AutoEventWireup="false" Inherits="dorvenex.diaglogin" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>dorvenex - Entrada</title>
	</HEAD>
	<body>
		<form id="frmLogin" method="post" runat="server">
			Login: <asp:TextBox id="txtLogin" runat="server"></asp:TextBox><br>
			Senha: <asp:TextBox id="txtSenha" runat="server" TextMode="Password"></asp:TextBox><br>
			<asp:Button id="btnEntrar" runat="server" Text="Entrar"></asp:Button><br>
			<asp:Label id="lblMensagem" runat="server"></asp:Label>
		</form>
	</body>
</HTML>
