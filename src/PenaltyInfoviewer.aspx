<%@ Page Language="C#" Inherits="Welririx.Billing.PenaltyInfoviewer" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Penalty Run Infoviewer</title></head>
<body>
<form id="form1" runat="server">
  <w:GroupArea ID="gaBillRun" runat="server">
    <w:Label ID="lblRunText" runat="server" Text="Penalty Run" /> <w:Label ID="lblPenaltyRunKey" runat="server" Bind="PENALTYRun.PenaltyKey" />
    <w:EditBox ID="ebDescription" runat="server" LabelText="Description:" Bind="PENALTYRun.Description" Enabled="false" />
  </w:GroupArea>
  <w:TabPane ID="tpPenaltyRun" runat="server">
    <w:TabPage ID="tabStatus" runat="server" Title="Status" Method="OnClickStatusTab" />
    <w:TabPage ID="tabBills" runat="server" Title="Bills" Method="OnClickBillsTab" />
    <w:TabPage ID="tabReversed" runat="server" Title="Reversed" Method="OnClickReversedTab" />
    <w:TabPage ID="tabExceptions" runat="server" Title="Exceptions" Method="OnClickExceptionTab" />
    <w:TabPage ID="tabLogs" runat="server" Title="Log" Method="OnClickBatchLogTab" />
    <w:TabPage ID="tabComments" runat="server" Title="Comments" Method="OnClickCommentsTab" />
  </w:TabPane>
  <w:NavigationBar ID="nbBillRunInfoviewer" runat="server">
    <w:Button ID="btnPrevious" runat="server" Text="Previous" Method="OnInfoPrevious" />
    <w:Button ID="btnNext" runat="server" Text="Next" Method="OnInfoNext" />
    <w:Button ID="btnGenerate" runat="server" Text="Generate" Method="OnClickGenerate" Enabled="false" />
    <w:Button ID="btnSchedule" runat="server" Text="Schedule" Method="OnClickSchedule" />
    <w:Button ID="btnCancel" runat="server" Text="Cancel Run" Method="OnClickCancel" />
  </w:NavigationBar>
</form>
</body>
</html>
