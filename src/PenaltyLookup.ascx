<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyLookup" %>
<w:GroupArea ID="gaLookup" runat="server" Title="Penalty Run Lookup">
  <w:SearchGridLayout ID="sglContainer" runat="server">
    <w:EditBox ID="ebPenaltyRun" runat="server" LabelText="Penalty Run:" Bind="Penalty.PenaltyKey" DataType="Integer" Method="OnClickPenaltyRunPopup" />
    <w:EditBox ID="ebDescription" runat="server" LabelText="Description:" Bind="Penalty.Description" />
    <w:DropDownBox ID="ddbPenaltyRunType" runat="server" LabelText="Run Type:" Bind="Penalty.RunType" />
    <w:EditBox ID="ebBillType" runat="server" LabelText="Bill Type:" Bind="Penalty.BillType.BillType" />
    <w:EditBox ID="ebGroup" runat="server" LabelText="Group:" Bind="Penalty.AccountGroup.Code" />
    <w:EditBox ID="ebSubgroup" runat="server" LabelText="Subgroup:" Bind="Penalty.AccountSubgroup.Code" />
    <w:EditBox ID="ebCycle" runat="server" LabelText="Cycle:" Bind="Penalty.BillingCycle.Code" Enabled="false" />
    <w:EditBox ID="ebRoute" runat="server" LabelText="Route:" Enabled="false" Method="OnClickRoutePopup" />
    <w:EditBox ID="ebInitiatedBy" runat="server" LabelText="Initiated By:" Bind="Penalty.InitiatedBy.EmployeeID" />
    <w:EditBox ID="ebInitiatedOn" runat="server" LabelText="Initiated On:" Bind="Penalty.InitiatedDateTime" DataType="DateTime" />
    <w:EditBox ID="ebNumberofAccounts" runat="server" LabelText="Number of Accounts:" Bind="Penalty.NumberOfAccounts" DataType="Integer" />
  </w:SearchGridLayout>
</w:GroupArea>
<w:GroupArea ID="gaPenaltyRunResults" runat="server" Title="Penalty Runs">
  <w:Grid ID="gdPenaltyRunResults" runat="server" Moniker="Welririx.Billing.Penalty" Key="Penalty.PenaltyKey" InfoViewer="Welririx.Billing.PenaltyInfoviewerApplet" ReturnMethod="ReturnToPenaltyLookup">
    <w:GridColumn ID="gcPenaltyKey" runat="server" Bind="Penalty.PenaltyKey" DisplayName="Penalty Run" />
    <w:GridColumn ID="gcDescription" runat="server" Bind="Penalty.Description" DisplayName="Description" />
    <w:GridColumn ID="gcRunType" runat="server" Bind="Penalty.RunType" DisplayName="Type" />
    <w:GridColumn ID="gcBillType" runat="server" Bind="Penalty.BillType.BillType" DisplayName="Bill Type" />
    <w:GridColumn ID="gcInitiatedBy" runat="server" Bind="Penalty.InitiatedBy.EmployeeID" DisplayName="Initiated By" />
    <w:GridColumn ID="gcInitiatedOn" runat="server" Bind="Penalty.InitiatedDateTime" DisplayName="Initiated On" />
    <w:GridColumn ID="gcAccounts" runat="server" Bind="Penalty.NumberOfAccounts" DisplayName="Accounts" />
    <w:GridColumn ID="gcTotal" runat="server" Bind="Penalty.TotalAmount" DisplayName="Total" />
  </w:Grid>
</w:GroupArea>
