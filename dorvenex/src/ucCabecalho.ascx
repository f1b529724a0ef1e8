<%@ Control Language="c#" Codebehind="ucCabecalho.ascx.cs" AutoEventWireup="false" Inherits="dorvenex.ucCabecalho" %>
<asp:HyperLink id="hlkHome" runat="server" NavigateUrl="default.aspx">Início</asp:HyperLink> |
<asp:HyperLink id="hlkSair" runat="server" NavigateUrl="diaglogin.aspx">Sair</asp:HyperLink>
