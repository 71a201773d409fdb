<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRunInfoviewerBillTab" %>
<w:GroupArea ID="GroupArea1" runat="server" Title="Bills Charged">
  <w:Grid ID="grdBills" runat="server" Key="Bill.BillKey" MultiSelect="true">
    <w:GridColumn ID="gcBillKey" runat="server" Bind="Bill.BillKey" DisplayName="Bill" />
    <w:GridColumn ID="gcAccountKey" runat="server" Bind="Bill.Account.AccountKey" DisplayName="Account" />
    <w:GridColumn ID="gcBillType" runat="server" Bind="Bill.BillType.BillType" DisplayName="Bill Type" />
    <w:GridColumn ID="gcDueDate" runat="server" Bind="Bill.DueDate" DisplayName="Due Date" />
    <w:GridColumn ID="gcAmount" runat="server" Bind="Penalty.Amount" DisplayName="Penalty" />
  </w:Grid>
</w:GroupArea>
