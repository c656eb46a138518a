<%@ Page Language="C#" AutoEventWireup="true" Inherits="FrontEnd_IndexPortfolio" %>
