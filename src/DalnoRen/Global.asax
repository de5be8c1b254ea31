<%@ Application Inherits="DalnoRen.MvcApplication" Language="C#" %>
