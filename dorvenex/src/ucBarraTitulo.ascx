<%@ Control Language="c#" Codebehind="ucBarraTitulo.ascx.cs" AutoEventWireup="false" Inherits="dorvenex.ucBarraTitulo" %>
<table width="100%">
	<tr>
		<td><asp:Label id="lblTitulo" runat="server"></asp:Label></td>
		<td align="right"><asp:Label id="lblUsuarioBarra" runat="server"></asp:Label> - <asp:Label id="lblDataBarra" runat="server"></asp:Label></td>
	</tr>
</table>
