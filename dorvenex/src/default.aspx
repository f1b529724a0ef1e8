<%@ Page language="c#" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc1" TagName="ucCabecalho" Src="ucCabecalho.ascx" %>
<%@ Register TagPrefix="uc1" TagName="ucBarraTitulo" Src="ucBarraTitulo.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>dorvenex</title>
	</HEAD>
	<body>
		<form id="frmInicio" method="post" runat="server">
			<uc1:ucCabecalho id="ucCabecalho1" runat="server"></uc1:ucCabecalho>
			<uc1:ucBarraTitulo id="ucBarraTitulo1" runat="server" Titulo="dorvenex - Rastreamento de Veículos"></uc1:ucBarraTitulo>
		</form>
	</body>
</HTML>
