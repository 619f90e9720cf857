<%@ Application Codebehind="Global.asax.cs" Inherits="MelnoTor._0.WebApiApplication" Language="C#" %>
