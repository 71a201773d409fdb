<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRunInfoviewerBatchLogTab" %>
<w:GroupArea ID="gaException" runat="server" Title="Batch Log">
  <w:Grid ID="grdBatchLog" runat="server" Key="LogKey">
    <w:GridColumn ID="LogTime" runat="server" DisplayName="Time" />
    <w:GridColumn ID="Message" runat="server" DisplayName="Message" />
  </w:Grid>
</w:GroupArea>
