<%@ Page language="c#" Codebehind="preqtxt.aspx.cs" AutoEventWireup="false" Inherits="dorvenex.preqtxt" %>
