// Stand-ins for the popups of other billing modules that the penalty applets call: bill type,
// route and adjustment code searches, and the adjustment approval. Their views are built in code.
using System.Web.UI;
using Welririx.BillingCommon;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>A search popup whose view (criteria and grid) is given by its columns.</summary>
	public abstract class CodeSearchPopupApplet : SearchApplet
	{
		protected abstract string Entity { get; }
		protected abstract string[] Columns { get; }

		/// <summary>Opens the popup already searched, filtered with Like on the column when a value is typed.</summary>
		protected Result Open(string p_Column, object p_Value)
		{
			DBOperativeCollection filter = new DBOperativeCollection();
			if (Converter.CastToString(p_Value).Trim().Length > 0)
				filter.Add(new IDOperativeByCommonID("Billing", p_Column, ComparisonOperator.Like, Converter.CastToString(p_Value).Trim()));
			return InitView(true, true, "code:" + Entity, filter);
		}

		public override Control CreateView()
		{
			SearchGridLayout layout = new SearchGridLayout { ID = "sglPopup" };
			layout.Controls.Add(new EditBox { ID = "ebCriteria", LabelText = Columns[0] + ":", Bind = Columns[0] });
			Grid grid = new Grid { ID = "gdPopup", Moniker = "Welririx.Billing." + Entity, Key = Columns[Columns.Length - 1] };
			foreach (string c in Columns) grid.Controls.Add(new GridColumn { ID = "gc" + c.Replace(".", ""), Bind = c, DisplayName = c });
			layout.Controls.Add(grid);
			return layout;
		}
	}

	public class TransactionLookupBillTypePopupApplet : CodeSearchPopupApplet
	{
		protected override string Entity { get { return "BillType"; } }
		protected override string[] Columns { get { return new[] { "BillType", "Description", "PenaltyRate", "BillTypeKey" }; } }
		public Result InitView(string p_BillType) { DefaultTitle = "Bill Types"; return Open("BillType", p_BillType); }
	}

	public class BillRunRoutePopupApplet : CodeSearchPopupApplet
	{
		protected override string Entity { get { return "Route"; } }
		protected override string[] Columns { get { return new[] { "Route.RouteId", "Route.Description", "Route.ReadingCycle.Code", "Route.RouteKey" }; } }
		public Result InitView(string p_Title, string p_RouteId) { DefaultTitle = p_Title; return Open("Route.RouteId", p_RouteId); }
	}

	public class WaivePenaltyCodePopupApplet : CodeSearchPopupApplet
	{
		protected override string Entity { get { return "LineItemSetup"; } }
		protected override string[] Columns { get { return new[] { "LineItemSetup.Code", "LineItemSetup.Description", "LineItemSetup.NeedsApproval", "LineItemSetup.LineItemSetupKey" }; } }
		public Result InitView(object p_Code) { DefaultTitle = "Adjustment Codes"; return Open("LineItemSetup.Code", p_Code); }
	}

	/// <summary>Shows an adjustment waiting for approval; Approve posts it and closes with it.</summary>
	public class AdjustAccountAdjustmentApprovalApplet : Welririx.UI.Web.ChildVisualApplet
	{
		private IAdjustment m_Adjustment;

		public Result InitView(IAdjustment p_Adjustment)
		{
			m_Adjustment = p_Adjustment;
			DefaultTitle = "Adjustment Approval";
			return SetViewPage("code:AdjustmentApproval");
		}

		public override Control CreateView()
		{
			GroupArea area = new GroupArea { ID = "gaApproval", Title = "Adjustment waiting for approval" };
			area.Controls.Add(new Label { ID = "lblAdjustment", Text = "Account " + m_Adjustment.Account.AccountKey + ", bill " + m_Adjustment.Bill.BillKey
				+ ", code " + m_Adjustment.AdjustmentTypeSetup.Code + ", amount " + m_Adjustment.Amount.ToString("0.00") + ". " });
			area.Controls.Add(new Button { ID = "btnApprove", Text = "Approve", Method = "OnApprove" });
			return area;
		}

		public Result OnApprove()
		{
			m_Adjustment.Status = "Approved";
			Result res = m_Adjustment.Add();
			if (res.IsSuccess) res += CloseModalView(true, m_Adjustment);
			return res;
		}
	}
}
