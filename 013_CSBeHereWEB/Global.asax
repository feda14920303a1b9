<%@ Application Codebehind="Global.asax.cs" Inherits="CSBeHereWEB.MvcApplication" Language="C#" %>
