<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRoutePopup" %>
<w:SearchGridLayout ID="SearchGridLayout1" runat="server">
  <w:EditBox ID="ebRouteId" runat="server" LabelText="Route:" Bind="Route.RouteId" />
  <w:EditBox ID="ebDescription" runat="server" LabelText="Description:" Bind="Route.Description" />
  <w:EditBox ID="ebCycle" runat="server" LabelText="Cycle:" Bind="Route.ReadingCycle.Code" />
  <w:Grid ID="gridRoute" runat="server" Moniker="Welririx.MeterManagement.Water.Route" Key="Route.RouteId">
    <w:GridColumn ID="gcRouteId" runat="server" Bind="Route.RouteId" DisplayName="Route" />
    <w:GridColumn ID="gcDescription" runat="server" Bind="Route.Description" DisplayName="Description" />
    <w:GridColumn ID="gcCycle" runat="server" Bind="Route.ReadingCycle.Code" DisplayName="Cycle" />
  </w:Grid>
</w:SearchGridLayout>
