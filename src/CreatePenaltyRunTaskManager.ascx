<%@ Control Language="C#" Inherits="Welririx.Billing.CreatePenaltyRunTaskManager" %>
<w:GroupArea ID="gaCondition" runat="server" Title="Penalty Run Task Condition">
  <w:EditBox ID="ebBillType" runat="server" LabelText="Bill Type:" Method="OnClickBillTypePopup" />
  <w:EditBox ID="ebCycle" runat="server" LabelText="Cycle:" />
  <w:EditBox ID="ebAddressRoute" runat="server" LabelText="Route:" Method="OnClickRoutePopup" />
  <w:EditBox ID="ebCommitInterval" runat="server" LabelText="Commit Interval:" DataType="Integer" />
  <w:EditBox ID="ebGroup" runat="server" LabelText="Account Group:" />
  <w:EditBox ID="ebSubgroup" runat="server" LabelText="Subgroup:" />
</w:GroupArea>
