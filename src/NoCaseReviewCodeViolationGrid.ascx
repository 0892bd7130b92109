<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.NoCaseReviewCodeViolationGrid" %>
<p class="noviolations">The cases of these reviews have no open code violations.</p>
