<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRunInfoviewerStatusTab" %>
<w:GroupArea ID="gaStatus" runat="server" Title="Status">
  <w:GroupArea ID="gaStatusSection" runat="server" />
</w:GroupArea>
<w:GroupArea ID="gaDetails" runat="server" Title="Details">
  <w:GroupArea ID="gaDetailSection" runat="server">
    <w:TextTemplate ID="ttTotalAccounts" runat="server">
      <p><w:Label ID="lblTotalAccounts" runat="server" /></p>
      <p><w:Label ID="lblTotalPenaltyCharges" runat="server" /></p>
    </w:TextTemplate>
  </w:GroupArea>
</w:GroupArea>
<w:GroupArea ID="GroupArea1" runat="server">
  <w:GroupArea ID="gaExceptionSection" runat="server" Title="Exceptions">
    <w:TextTemplate ID="ttTotalException" runat="server"><w:Label ID="lblTotalException" runat="server" /></w:TextTemplate>
  </w:GroupArea>
</w:GroupArea>
<w:GroupArea ID="gaParameters" runat="server" Title="Parameters">
  <w:GroupArea ID="gaParameterSection" runat="server">
    <w:EditBox ID="ebBillType" runat="server" LabelText="Bill Type:" Bind="PENALTYRun.BillType.BillType" Enabled="false" />
    <w:EditBox ID="ebCycle" runat="server" LabelText="Cycle:" Bind="PENALTYRun.BillingCycle.Code" Enabled="false" />
    <w:EditBox ID="ebRoute" runat="server" LabelText="Route:" Bind="PENALTYRun.Route.RouteId" Enabled="false" />
    <w:EditBox ID="ebAccountGroup" runat="server" LabelText="Account Group:" Bind="PENALTYRun.AccountGroup.Code" Enabled="false" />
    <w:EditBox ID="ebAccountSubgroup" runat="server" LabelText="Subgroup:" Bind="PENALTYRun.AccountSubgroup.Code" Enabled="false" />
    <w:CheckBox ID="chkReverseRun" runat="server" Text="Reverse Run" Method="OnClickReverse" Enabled="false" />
    <w:RadioList ID="rbProcessingMethod" runat="server" Items="0:Run Now;1:Schedule" SelectedValue="0" Method="OnProcessingMethodChange" Enabled="false" />
    <w:EditBox ID="ebPenaltyRunStartDateTime" runat="server" LabelText="Start Date/Time:" DataType="DateTime" Enabled="false" />
  </w:GroupArea>
</w:GroupArea>
<w:GroupArea ID="GroupArea2" runat="server">
  <w:UserControlContainer ID="uccPenaltyRunProgress" runat="server" />
</w:GroupArea>
