<%@ Page Language="C#" Inherits="Welririx.Billing.PenaltyRunOneOff" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Penalty Run</title></head>
<body>
<form id="form1" runat="server">
  <w:GroupArea ID="gaOneOff" runat="server">
    <w:EditBox ID="ebProjectedDate" runat="server" LabelText="Projected Date:" Bind="Penalty.RunDate" DataType="DateTime" Required="true" />
    <w:EditBox ID="ebSuccess" runat="server" LabelText="Projected Amount:" Bind="Penalty.TotalAmount" Enabled="false" OnTextChanged="ebSuccess_TextChanged" />
  </w:GroupArea>
  <w:NavigationBar ID="nbOneOffRun" runat="server">
    <w:Button ID="btnProject" runat="server" Text="Project" Method="OnClickProjectPenalty" />
    <w:Button ID="btnClose" runat="server" Text="Close" Method="OnClose" />
  </w:NavigationBar>
</form>
</body>
</html>
