<%@ Application Codebehind="Global.asax.cs" Inherits="CyteTor.VALROVAN.LORRILIA.MvcApplication" Language="C#" %>
