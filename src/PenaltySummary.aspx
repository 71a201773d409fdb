<%@ Page Language="C#" Inherits="Welririx.Billing.PenaltySummary" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Penalty Run Summary</title></head>
<body>
<form id="form1" runat="server">
  <p><w:Label ID="lblPenalty" runat="server" Text="Penalty run" /> <w:Label ID="lblPenaltyKey" runat="server" Bind="Penalty.PenaltyKey" /> <w:Label ID="label1" runat="server" Text="has ended." /></p>
  <p><w:Label ID="lbladded" runat="server" Text="Accounts charged:" /> <w:Label ID="lblPenaltyNo" runat="server" Bind="Penalty.NumberOfAccounts" /></p>
  <w:TextTemplate ID="ttTotalTime" runat="server"><w:Label ID="lblTotalTime" runat="server" Text="Total time:" /> <w:Label ID="lblElapsedTime" runat="server" /></w:TextTemplate>
  <w:TextTemplate ID="ttCompletionTime" runat="server"><w:Label ID="lblCompletiontime" runat="server" Text="Completed at:" /> <w:Label ID="lblCompletedTime" runat="server" /></w:TextTemplate>
  <p><w:Label ID="lblAddAnother" runat="server" Text="View the run, or create another." /></p>
  <w:NavigationBar ID="nbCreatePenaltySummary" runat="server">
    <w:Button ID="btnInfoviewer" runat="server" Text="Penalty Infoviewer" Method="OnClickPenaltyInfoviewer" />
    <w:Button ID="btnAddAnother" runat="server" Text="Create Another Penalty Run" Method="OnClickAddAnotherPenalty" />
  </w:NavigationBar>
</form>
</body>
</html>
