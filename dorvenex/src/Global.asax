<%@ Application Codebehind="Global.asax.cs" Inherits="dorvenex.Global" %>
