<%@ Page Language="C#" Inherits="Welririx.Billing.PenaltyRunWaivePenalty" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Waive Penalty</title></head>
<body>
<form id="form1" runat="server">
  <w:GroupArea ID="gaOneOff" runat="server">
    <w:EditBox ID="ebAdjustmentType" runat="server" LabelText="Adjustment Code:" Bind="Adjustment.AdjustmentTypeSetup.Code" Required="true"
      Method="OnAdjustmentCodePopup" ChangeMethod="OnChangeAdjustmentCode" />
  </w:GroupArea>
  <w:NavigationBar ID="nbOneOffRun" runat="server">
    <w:Button ID="btnWaivePenalty" runat="server" Text="Waive Penalty" Method="OnClickWaivePenalty" />
    <w:Button ID="btnClose" runat="server" Text="Close" Method="OnClose" />
  </w:NavigationBar>
</form>
</body>
</html>
