<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRunPopup" %>
<w:SearchGridLayout ID="sglPenaltyRun" runat="server">
  <w:EditBox ID="ebPenaltyKey" runat="server" LabelText="Penalty Run:" Bind="Penalty.PenaltyKey" DataType="Integer" />
  <w:EditBox ID="ebDescription" runat="server" LabelText="Description:" Bind="Penalty.Description" />
  <w:EditBox ID="EditBox1" runat="server" LabelText="Bill Type:" Bind="Penalty.BillType.BillType" />
  <w:EditBox ID="EditBox2" runat="server" LabelText="Initiated By:" Bind="Penalty.InitiatedBy.EmployeeID" />
  <w:Grid ID="gdPenaltyRun" runat="server" Moniker="Welririx.Billing.Penalty" Key="Penalty.PenaltyKey">
    <w:GridColumn ID="gcRouteId" runat="server" Bind="Penalty.PenaltyKey" DisplayName="Penalty Run" />
    <w:GridColumn ID="gcDescription" runat="server" Bind="Penalty.Description" DisplayName="Description" />
    <w:GridColumn ID="gcRunType" runat="server" Bind="Penalty.RunType" DisplayName="Type" />
  </w:Grid>
</w:SearchGridLayout>
