<%@ Page Language="C#" Inherits="Welririx.Billing.CreatePenaltyRunPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Create Penalty Run</title></head>
<body>
<form id="form1" runat="server">
  <w:GroupArea ID="gaPenaltyRun" runat="server" Title="Create Penalty Run">
    <w:Label ID="lblParameters" runat="server" Text="Parameters" />
    <w:GroupArea ID="gaPenalty" runat="server">
      <w:EditBox ID="ebBillType" runat="server" LabelText="Bill Type:" Bind="Penalty.BillType.BillType" Required="true" Method="OnClickBillTypePopup" />
      <w:EditBox ID="ebCycle" runat="server" LabelText="Cycle:" Bind="Penalty.BillingCycle.Code" />
      <w:EditBox ID="ebDescription" runat="server" LabelText="Description:" Bind="Penalty.Description" />
      <w:EditBox ID="ebAccountGroup" runat="server" LabelText="Account Group:" Bind="Penalty.AccountGroup.Code" />
      <w:EditBox ID="ebAccountSubGroup" runat="server" LabelText="Subgroup:" Bind="Penalty.AccountSubgroup.Code" />
      <w:EditBox ID="ebAddressRoute" runat="server" LabelText="Route:" Bind="Penalty.Route.RouteId" Enabled="false" Method="OnClickRoutePopup" />
    </w:GroupArea>
    <w:UserControlContainer ID="uccPenaltySchedule" runat="server" />
    <w:UserControlContainer ID="uccPenaltyProgress" runat="server" />
  </w:GroupArea>
  <w:NavigationBar ID="nbPenalty" runat="server">
    <w:Button ID="btnGenerate" runat="server" Text="Generate" Method="OnClickGenerate" />
    <w:Button ID="btnCancel" runat="server" Text="Cancel Run" Method="OnClickCancel" />
  </w:NavigationBar>
</form>
</body>
</html>
