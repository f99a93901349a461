<%@ Application Inherits="Zenlelin.Web.WebApiApplication" Language="C#" %>
