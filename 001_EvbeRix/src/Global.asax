<%@ Application Codebehind="Global.asax.cs" Inherits="EvbeRix.MvcApplication" Language="C#" %>
