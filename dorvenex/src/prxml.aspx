<%@ Page language="c#" Codebehind="prxml.aspx.cs" AutoEventWireup="false" Inherits="dorvenex.prxml" %>
