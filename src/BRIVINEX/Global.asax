<%@ Application Codebehind="Global.asax.cs" Inherits="BRIVINEX.WebApiApplication" Language="C#" %>
