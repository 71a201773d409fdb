<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyAppletBlank" %>
