<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyProgress" %>
<w:GroupArea ID="gaPenaltyProgress" runat="server" Title="Progress">
  <p><w:Label ID="lblProgress" runat="server" Text="Progress:" /> <w:Label ID="lblPercentageProgress" runat="server" /> <w:Label ID="lblPercent" runat="server" /></p>
  <p><w:Label ID="lblAverageAPM" runat="server" Text="Accounts a minute:" /> <w:Label ID="lblAPM" runat="server" /></p>
  <p><w:Label ID="lblAccountsProcessed" runat="server" Text="Accounts processed:" /> <w:Label ID="lblProcessedAccountsNo" runat="server" />
     <w:Label ID="lblOutOf" runat="server" Text="out of" /> <w:Label ID="lblTotalAccount" runat="server" /> <w:Label ID="lblTotalAccounts" runat="server" Text="accounts" /></p>
  <p><w:Label ID="lblTimeElapsedSoFar" runat="server" Text="Time elapsed:" /> <w:Label ID="lblElapsedTimeSoFar" runat="server" /></p>
  <p><w:Label ID="lblEstimateTime" runat="server" Text="Time left:" /> <w:Label ID="lblTimeLeft" runat="server" /></p>
  <w:Button ID="btnRefresh" runat="server" Text="Refresh" Method="OnClickRefresh" />
</w:GroupArea>
