<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRunInfoviewerReverseTab" %>
<w:GroupArea ID="GroupArea1" runat="server" Title="Reversed Penalties">
  <w:Grid ID="grdReversedPenalty" runat="server" Key="Bill.BillKey">
    <w:GridColumn ID="gcBillKey" runat="server" Bind="Bill.BillKey" DisplayName="Bill" />
    <w:GridColumn ID="gcAccountKey" runat="server" Bind="Bill.Account.AccountKey" DisplayName="Account" />
    <w:GridColumn ID="gcReverseBy" runat="server" Bind="Penalty.PenaltyKey" DisplayName="Reversed By Run" />
    <w:GridColumn ID="gcPenalty" runat="server" Bind="Penalty.Amount" DisplayName="Penalty" />
  </w:Grid>
</w:GroupArea>
