// Stand-in for the maker's search framework (Welririx.Search, Welririx.Core.Data): a search
// applet runs one parameterised SELECT against the database view named for its grid's entity
// ("Search_" + the last part of the grid's Moniker), whose columns are named by bind path.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Core.Data
{
	public enum ComparisonOperator { Equal, Equals, Like }

	/// <summary>One WHERE term: a bind path (a column of the search view), an operator and a value.</summary>
	public class IDOperativeByCommonID
	{
		public string Bind { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }
		public IDOperativeByCommonID(string p_ProductFamily, string p_Bind, ComparisonOperator p_Operator, object p_Value)
		{
			Bind = p_Bind; Operator = p_Operator; Value = p_Value;
		}

		public string ToSql(List<object> p_Args)
		{
			if (!Regex.IsMatch(Bind, @"^[A-Za-z0-9_.]+$")) throw new ArgumentException("Bad column " + Bind);
			string column = "\"" + Bind + "\"", p = "@p" + p_Args.Count;
			switch (Operator)
			{
				case ComparisonOperator.Like: p_Args.Add(Converter.CastToString(Value) + "%"); return column + " LIKE " + p;
				default: p_Args.Add(Value); return column + " = " + p;
			}
		}
	}

	public class DBOperativeCollection : List<IDOperativeByCommonID> { }
}

namespace Welririx.Core.Data.Paging
{
	public enum OrderByDirection { Ascending, Descending }
	public class SortField { public string Field; public OrderByDirection Direction; }
	public class PagerEventArgs : EventArgs { }

	/// <summary>A query whose rows a grid shows; BeforePage lets the owner set OrderBy from CurrentSort.</summary>
	public class FreeFormPager
	{
		private readonly string m_Select;
		private readonly object[] m_Args;
		public string OrderBy { get; set; }
		public SortField[] CurrentSort { get; set; }
		public event EventHandler<PagerEventArgs> BeforePage;
		public FreeFormPager(string p_Select, params object[] p_Args) { m_Select = p_Select; m_Args = p_Args; OrderBy = NullDefault.StringDefault; }
		public DataTable GetPage()
		{
			if (BeforePage != null) BeforePage(this, new PagerEventArgs());
			return Db.Query(m_Select + OrderBy, m_Args);
		}
	}
}

namespace Welririx.Search
{
	public class SearchApplet : ChildVisualApplet
	{
		public const string c_SearchComboPrefix = "";
		public const string c_SearchEditPrefix = "";
		private bool m_SearchOnLoad;
		private DBOperativeCollection m_InitialFilter;

		protected Result InitView(bool p_ApplyCriteria, string p_Url) { return InitView(p_ApplyCriteria, false, p_Url, null); }
		protected Result InitView(bool p_ApplyCriteria, bool p_Search, string p_Url) { return InitView(p_ApplyCriteria, p_Search, p_Url, null); }
		/// <summary>Shows the search view; with p_Search the search runs with the filter when it opens.</summary>
		protected Result InitView(bool p_ApplyCriteria, bool p_Search, string p_Url, DBOperativeCollection p_Filter)
		{
			m_SearchOnLoad = p_Search;
			m_InitialFilter = p_Filter;
			return SetViewPage(p_Url);
		}

		protected override Result InitialLoad()
		{
			Result res = base.InitialLoad();
			if (res.IsSuccess && m_SearchOnLoad) res += PerformSearch(m_InitialFilter ?? new DBOperativeCollection(), true);
			return res;
		}

		public virtual Result PerformSearch() { return PerformSearchAddingWhereOps(new DBOperativeCollection()); }

		/// <summary>Searches with the filter alone (p_FilterOnly) or with the filled criteria too.</summary>
		protected Result PerformSearch(DBOperativeCollection p_Filter, bool p_FilterOnly)
		{
			return Search(p_FilterOnly ? p_Filter : Criteria().Concat(p_Filter));
		}

		/// <summary>Searches with the filled criteria and the extra WHERE terms.</summary>
		protected Result PerformSearchAddingWhereOps(DBOperativeCollection p_WhereOps) { return Search(Criteria().Concat(p_WhereOps)); }

		/// <summary>Criteria controls with a value: a number or date equals, text matches from the start.</summary>
		private IEnumerable<IDOperativeByCommonID> Criteria()
		{
			foreach (IBindable c in Page.All<IBindable>().Where(x => !string.IsNullOrEmpty(x.Bind) && ((System.Web.UI.WebControls.WebControl)x).Enabled))
			{
				string v = Converter.CastToString(c.Value).Trim();
				if (v == "") continue;
				EditBox box = c as EditBox;
				bool exact = !(c is EditBox) || box.DataType == "Integer" || box.DataType == "Decimal" || box.DataType == "DateTime";
				yield return new IDOperativeByCommonID("Billing", c.Bind, exact ? ComparisonOperator.Equal : ComparisonOperator.Like, v);
			}
		}

		private Result Search(IEnumerable<IDOperativeByCommonID> p_Terms)
		{
			Grid grid = Page.All<Grid>().FirstOrDefault();
			if (grid == null) return new Result(this, 0, ResultSeverity.Error, "No grid to search into.");
			List<object> args = new List<object>();
			string where = string.Join(" AND ", p_Terms.Select(t => t.ToSql(args)));
			string view = "Search_" + grid.Moniker.Split('.').Last();
			DataTable rows = Db.Query("SELECT * FROM \"" + view + "\"" + (where == "" ? "" : " WHERE " + where) + " ORDER BY 1", args.ToArray());
			Result res = grid.AddData(rows);
			if (rows.Rows.Count == 0) res += new Result(this, 0, ResultSeverity.Warning, "No records found.");
			return res;
		}

		/// <summary>Select: closes the popup with the grid's selection.</summary>
		public Result OnSelect()
		{
			Grid grid = Page.All<Grid>().FirstOrDefault();
			GridState state = grid == null ? null : grid.Value as GridState;
			if (state == null || state.SelectedRows.Count == 0) return new Result(this, 0, ResultSeverity.Warning, "Select a row first.");
			return CloseModalView(true, state);
		}

		/// <summary>Open: shows the selected row in the info viewer the grid names, which calls back the grid's ReturnMethod when it closes.</summary>
		public Result OnOpen()
		{
			Grid grid = Page.All<Grid>().FirstOrDefault();
			GridState state = grid == null ? null : grid.Value as GridState;
			if (state == null || state.SelectedRows.Count == 0) return new Result(this, 0, ResultSeverity.Warning, "Select a row first.");
			string callback = grid.Attributes["ReturnMethod"];
			return CallChildApplet(grid.Attributes["InfoViewer"], callback == null ? null : (EventDelegate)Delegate.CreateDelegate(typeof(EventDelegate), this, callback), state.SelectedKey);
		}

		public Result OnPrint() { return new Result(this, 0, ResultSeverity.Warning, "Printing is not available here."); }
	}
}
