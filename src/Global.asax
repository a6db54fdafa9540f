<%@ Application Codebehind="Global.asax.cs" Inherits="JaldeTra.MvcApplication" Language="C#" %>
