<%@ Control Language="C#" Inherits="Welririx.Billing.PenaltySchedule" %>
<w:GroupArea ID="gaPenaltySchedule" runat="server" Title="Processing">
  <w:RadioList ID="rbProcessingMethod" runat="server" Items="0:Run Now;1:Schedule" SelectedValue="0" Method="OnProcessingMethodChange" />
  <w:EditBox ID="ebPenaltyStartDateTime" runat="server" LabelText="Start Date/Time:" DataType="DateTime" Enabled="false" />
</w:GroupArea>
