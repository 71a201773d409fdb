<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltyRunInfoviewerExceptionTab" %>
<w:GroupArea ID="gaException" runat="server" Title="User Exceptions">
  <w:Grid ID="grdException" runat="server" Key="USEREXCEPTIONKEY">
    <w:GridColumn ID="USEREXCEPTIONKEY" runat="server" DisplayName="Exception" />
    <w:GridColumn ID="ACCOUNTKEY" runat="server" DisplayName="Account" />
    <w:GridColumn ID="PROCESSKEY" runat="server" DisplayName="Penalty Run" />
    <w:GridColumn ID="gcSeverityLevel" runat="server" Bind="SeverityLevel" DisplayName="Severity" />
    <w:GridColumn ID="gcMessage" runat="server" Bind="Message" DisplayName="Message" />
  </w:Grid>
</w:GroupArea>
<w:GroupArea ID="gaExceptionDetail" runat="server" Title="System Exceptions">
  <w:Grid ID="grdSystemExceptions" runat="server" Key="ProcessLogKey">
    <w:GridColumn ID="LogTime" runat="server" DisplayName="Time" />
    <w:GridColumn ID="SeverityLevel" runat="server" DisplayName="Severity" />
    <w:GridColumn ID="Message" runat="server" DisplayName="Message" />
  </w:Grid>
</w:GroupArea>
