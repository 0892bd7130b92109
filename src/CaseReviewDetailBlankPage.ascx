<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewDetailBlankPage" %>
