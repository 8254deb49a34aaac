<%@ Application Codebehind="Global.asax.cs" Inherits="QUADARIO.Security.Rest.v1.WebApiApplication" Language="C#" %>
