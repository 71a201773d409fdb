// Stand-in for the maker's server controls (Welririx.UI.Web.Controls): plain HTML controls that
// carry a Bind path (component ID + property path) and a Method (the applet method a click calls).
// A clicked control posts __EVENTTARGET=its UniqueID, so no script is needed to post back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using WebControls = System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	public interface IValueControl { object Value { get; set; } }
	public interface IBindable : IValueControl { string Bind { get; } }

	internal static class Html
	{
		public static string Enc(object p_Value) { return HttpUtility.HtmlEncode(Converter.CastToString(p_Value)); }
		/// <summary>A submit button that posts back as the given control.</summary>
		public static string PostButton(Control p_Control, string p_Text, bool p_Enabled, string p_Id)
		{
			return "<button type=\"submit\" name=\"__EVENTTARGET\" value=\"" + p_Control.UniqueID + "\"" + (p_Id != null ? " id=\"" + p_Id + "\"" : "") + (p_Enabled ? "" : " disabled=\"disabled\"") + ">" + Enc(p_Text) + "</button>";
		}
		/// <summary>Script for a control that posts back when it changes.</summary>
		public static string PostScript(Control p_Control)
		{
			return "var i=document.createElement('input');i.type='hidden';i.name='__EVENTTARGET';i.value='" + p_Control.UniqueID + "';this.form.appendChild(i);this.form.submit();";
		}
		public static string Format(object p_Value)
		{
			if (p_Value is DateTime) return (DateTime)p_Value == NullDefault.DateTimeDefault ? "" : ((DateTime)p_Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			if (p_Value is decimal) return ((decimal)p_Value).ToString("0.00", CultureInfo.InvariantCulture);
			if (p_Value is Enum) return Convert.ToString(Convert.ToChar(p_Value));
			return Converter.CastToString(p_Value);
		}
	}

	/// <summary>Reads and writes component properties by Bind path ("Penalty.BillType.BillTypeKey").</summary>
	public static class Binder
	{
		/// <summary>A property of the object's class, or of one of its interfaces (for explicit members).</summary>
		private static System.Reflection.PropertyInfo Property(object p_Object, string p_Name)
		{
			Type t = p_Object.GetType();
			return t.GetProperty(p_Name) ?? t.GetInterfaces().Select(i => i.GetProperty(p_Name)).FirstOrDefault(p => p != null);
		}

		public static bool TryRead(ComponentList p_List, string p_Bind, out object p_Value)
		{
			p_Value = null;
			if (string.IsNullOrEmpty(p_Bind)) return false;
			string[] parts = p_Bind.Split('.');
			object o = p_List.GetByID(parts[0]);
			for (int i = 1; i < parts.Length && o != null; i++)
			{
				System.Reflection.PropertyInfo p = Property(o, parts[i]);
				if (p == null) return false;
				o = p.GetValue(o, null);
			}
			if (o == null) return false;
			p_Value = o;
			return true;
		}

		public static void Write(ComponentList p_List, string p_Bind, object p_Value)
		{
			if (string.IsNullOrEmpty(p_Bind)) return;
			string[] parts = p_Bind.Split('.');
			object o = p_List.GetByID(parts[0]);
			for (int i = 1; i < parts.Length - 1 && o != null; i++)
			{
				System.Reflection.PropertyInfo p = Property(o, parts[i]);
				o = p == null ? null : p.GetValue(o, null);
			}
			if (o == null || parts.Length < 2) return;
			System.Reflection.PropertyInfo last = Property(o, parts[parts.Length - 1]);
			if (last == null || !last.CanWrite) return;
			try { last.SetValue(o, ConvertTo(p_Value, last.PropertyType), null); }
			catch (FormatException) { }
		}

		public static object ConvertTo(object p_Value, Type p_Type)
		{
			if (p_Value != null && p_Type.IsInstanceOfType(p_Value)) return p_Value;
			string s = Converter.CastToString(p_Value).Trim();
			if (p_Type == typeof(string)) return s;
			if (p_Type == typeof(DateTime)) return s == "" ? NullDefault.DateTimeDefault : DateTime.Parse(s, CultureInfo.InvariantCulture);
			if (p_Type.IsEnum) return s == "" ? Activator.CreateInstance(p_Type) : Enum.ToObject(p_Type, (int)s[0]);
			if (s == "") return Activator.CreateInstance(p_Type);
			return Convert.ChangeType(s, p_Type, CultureInfo.InvariantCulture);
		}
	}

	#region Commands
	/// <summary>A change to the page, applied before render; a lasting one is applied again at each render of the same view.</summary>
	public abstract class Command
	{
		public virtual bool Lasting { get { return true; } }
		public virtual string Key { get { return null; } }
		public abstract void Apply(Page p_Page);
	}

	public class CmdSetFocus : Command
	{
		private readonly string m_Id;
		public CmdSetFocus(string p_Id) { m_Id = p_Id; }
		public override bool Lasting { get { return false; } }
		public override void Apply(Page p_Page)
		{
			Control c = p_Page.FindById(m_Id);
			if (c != null) p_Page.SetFocus(c);
		}
	}

	public class CmdSetControlAttribute : Command
	{
		private readonly string m_Id, m_Attribute;
		private readonly object m_Value;
		public CmdSetControlAttribute(string p_Id, string p_Attribute, object p_Value) { m_Id = p_Id; m_Attribute = p_Attribute; m_Value = p_Value; }
		public override string Key { get { return "attr:" + m_Id + ":" + m_Attribute.ToLowerInvariant(); } }
		public override void Apply(Page p_Page)
		{
			Control c = p_Page.FindById(m_Id);
			if (c == null) return;
			bool flag = Converter.CastToString(m_Value).Equals("true", StringComparison.OrdinalIgnoreCase);
			switch (m_Attribute.ToLowerInvariant())
			{
				case "enabled": if (c is WebControls.WebControl) ((WebControls.WebControl)c).Enabled = flag; break;
				case "visible": c.Visible = flag; break;
				case "showpopupwhendisabled": if (c is EditBox) ((EditBox)c).ShowPopupWhenDisabled = flag; break;
				default: if (c is WebControls.WebControl) ((WebControls.WebControl)c).Attributes[m_Attribute] = Converter.CastToString(m_Value); break;
			}
		}
	}

	public class CmdSetInternalButtonDisabled : Command
	{
		private readonly string m_Id;
		private readonly bool m_Disabled;
		public CmdSetInternalButtonDisabled(string p_Id, bool p_Disabled) { m_Id = p_Id; m_Disabled = p_Disabled; }
		public override string Key { get { return "attr:" + m_Id + ":enabled"; } }
		public override void Apply(Page p_Page)
		{
			Button b = p_Page.FindById(m_Id) as Button;
			if (b != null) b.Enabled = !m_Disabled;
		}
	}

	public class CmdShowTab : Command
	{
		private readonly string m_Pane, m_Tab;
		private readonly bool m_Show;
		public CmdShowTab(string p_Pane, string p_Tab, bool p_Show) { m_Pane = p_Pane; m_Tab = p_Tab; m_Show = p_Show; }
		public override string Key { get { return "tab:" + m_Pane + ":" + m_Tab; } }
		public override void Apply(Page p_Page)
		{
			TabPane pane = p_Page.FindById(m_Pane) as TabPane;
			TabPage tab = pane == null ? null : pane.Tabs.FirstOrDefault(t => t.ID == m_Tab);
			if (tab != null) tab.Hidden = !m_Show;
		}
	}

	public class CmdSetValidationMsg : Command
	{
		private readonly string m_Id, m_Message;
		public CmdSetValidationMsg(string p_Id, string p_Message) { m_Id = p_Id; m_Message = p_Message; }
		public override bool Lasting { get { return false; } }
		public override void Apply(Page p_Page) { p_Page.Applet.Messages.Add(new Welririx.UI.Web.PendingMessage { Text = m_Id + ": " + m_Message, IsError = true }); }
	}

	public class CmdShowMessageBox
	{
		public enum MessageBoxType { OKOnly, Ok, Information, Success, Error }
		public enum MessageBoxButton { OK, YesNo }
	}
	#endregion

	#region Input controls
	public class EditBox : WebControls.WebControl, IBindable, IPostBackDataHandler, IPostBackEventHandler
	{
		public EditBox() : base(HtmlTextWriterTag.Span) { }
		public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
		public string Bind { get; set; }
		public string LabelText { get { return (string)ViewState["LabelText"] ?? ""; } set { ViewState["LabelText"] = value; } }
		/// <summary>The applet method of the popup button beside the box.</summary>
		public string Method { get; set; }
		/// <summary>The applet method called when the posted text differs from the last.</summary>
		public string ChangeMethod { get; set; }
		public bool Required { get; set; }
		/// <summary>Text, Integer, Decimal or DateTime: the search criteria and validation follow it.</summary>
		public string DataType { get; set; }
		public bool ShowPopupWhenDisabled { get { return (bool?)ViewState["SPWD"] ?? true; } set { ViewState["SPWD"] = value; } }
		public event EventHandler TextChanged;
		public object Value { get { return Text; } set { Text = Html.Format(value); } }

		public bool LoadPostData(string p_Key, System.Collections.Specialized.NameValueCollection p_Posted)
		{
			string v = p_Posted[p_Key];
			if (v == null || v == Text) return false;
			Text = v;
			return true;
		}
		public void RaisePostDataChangedEvent()
		{
			if (TextChanged != null) TextChanged(this, EventArgs.Empty);
			if (!string.IsNullOrEmpty(ChangeMethod)) ((Page)Page).InvokeApplet(this, ChangeMethod);
		}
		public void RaisePostBackEvent(string p_Argument) { ((Page)Page).InvokeApplet(this, Method); }

		protected override void RenderContents(HtmlTextWriter w)
		{
			w.Write("<label for=\"" + ClientID + "_t\">" + Html.Enc(LabelText) + "</label> ");
			w.Write("<input type=\"text\" id=\"" + ClientID + "_t\" name=\"" + UniqueID + "\" value=\"" + Html.Enc(Text) + "\"" + (IsEnabled ? "" : " disabled=\"disabled\"") + " /> ");
			if (!string.IsNullOrEmpty(Method)) w.Write(Html.PostButton(this, "...", IsEnabled || ShowPopupWhenDisabled, ClientID + "_popup"));
		}
		protected override void AddAttributesToRender(HtmlTextWriter w) { w.AddAttribute(HtmlTextWriterAttribute.Id, ClientID); w.AddAttribute(HtmlTextWriterAttribute.Class, "editbox"); }
	}

	public class CheckBox : WebControls.WebControl, IBindable, IPostBackDataHandler, IPostBackEventHandler
	{
		public CheckBox() : base(HtmlTextWriterTag.Span) { }
		public bool Checked { get { return (bool?)ViewState["Checked"] ?? false; } set { ViewState["Checked"] = value; } }
		public string Text { get; set; }
		public string Bind { get; set; }
		public string Method { get; set; }
		public object Value { get { return Checked; } set { Checked = Converter.CastToString(value).Equals("true", StringComparison.OrdinalIgnoreCase); } }
		protected override void OnInit(EventArgs e) { base.OnInit(e); Page.RegisterRequiresPostBack(this); }
		public bool LoadPostData(string p_Key, System.Collections.Specialized.NameValueCollection p_Posted)
		{
			if (IsEnabled && Visible) Checked = p_Posted[p_Key] != null;
			return false;
		}
		public void RaisePostDataChangedEvent() { }
		public void RaisePostBackEvent(string p_Argument) { ((Page)Page).InvokeApplet(this, Method); }
		protected override void RenderContents(HtmlTextWriter w)
		{
			w.Write("<input type=\"checkbox\" id=\"" + ClientID + "_c\" name=\"" + UniqueID + "\"" + (Checked ? " checked=\"checked\"" : "") + (IsEnabled ? "" : " disabled=\"disabled\"")
				+ (string.IsNullOrEmpty(Method) ? "" : " onclick=\"" + Html.PostScript(this) + "\"") + " /> <label for=\"" + ClientID + "_c\">" + Html.Enc(Text) + "</label>");
		}
	}

	/// <summary>A control whose value is the one chosen of its items.</summary>
	public abstract class SelectionControl : WebControls.WebControl, IBindable, IPostBackDataHandler
	{
		protected SelectionControl() : base(HtmlTextWriterTag.Span) { }
		public string Bind { get; set; }
		public string SelectedValue { get { return (string)ViewState["Value"] ?? ""; } set { ViewState["Value"] = value; } }
		public object Value { get { return SelectedValue; } set { SelectedValue = Html.Format(value); } }
		public bool LoadPostData(string p_Key, System.Collections.Specialized.NameValueCollection p_Posted)
		{
			if (p_Posted[p_Key] != null) SelectedValue = p_Posted[p_Key];
			return false;
		}
		public void RaisePostDataChangedEvent() { }
	}

	/// <summary>Radio buttons; Items is "value:text;value:text".</summary>
	public class RadioList : SelectionControl, IPostBackEventHandler
	{
		public string Items { get; set; }
		public string Method { get; set; }
		public void RaisePostBackEvent(string p_Argument) { ((Page)Page).InvokeApplet(this, Method); }
		protected override void RenderContents(HtmlTextWriter w)
		{
			foreach (string item in (Items ?? "").Split(';'))
			{
				string[] kv = item.Split(':');
				w.Write("<label><input type=\"radio\" name=\"" + UniqueID + "\" value=\"" + Html.Enc(kv[0]) + "\"" + (kv[0] == SelectedValue ? " checked=\"checked\"" : "")
					+ (IsEnabled ? "" : " disabled=\"disabled\"") + (string.IsNullOrEmpty(Method) ? "" : " onclick=\"" + Html.PostScript(this) + "\"") + " />" + Html.Enc(kv.Length > 1 ? kv[1] : kv[0]) + "</label> ");
			}
		}
	}

	[Serializable]
	public class DropDownItem
	{
		public string Text, Value;
		public DropDownItem(string p_Text, string p_Value, string p_Description) { Text = p_Text; Value = p_Value; }
	}

	public class DropDownBox : SelectionControl
	{
		public List<DropDownItem> Items { get { List<DropDownItem> l = (List<DropDownItem>)ViewState["Items"]; if (l == null) ViewState["Items"] = l = new List<DropDownItem>(); return l; } }
		public string LabelText { get; set; }
		protected override void RenderContents(HtmlTextWriter w)
		{
			w.Write("<label>" + Html.Enc(LabelText) + "</label> <select name=\"" + UniqueID + "\" id=\"" + ClientID + "_s\"" + (IsEnabled ? "" : " disabled=\"disabled\"") + ">");
			foreach (DropDownItem i in Items)
				w.Write("<option value=\"" + Html.Enc(i.Value) + "\"" + (i.Value == SelectedValue ? " selected=\"selected\"" : "") + ">" + Html.Enc(i.Text) + "</option>");
			w.Write("</select>");
		}
	}

	public class Label : WebControls.Label, IBindable
	{
		public string Bind { get; set; }
		public object Value { get { return Text; } set { Text = Html.Format(value); } }
	}

	public class Button : WebControls.WebControl, IPostBackEventHandler
	{
		public string Text { get; set; }
		public string Method { get; set; }
		public bool ValidatesPageControls { get; set; }
		public void RaisePostBackEvent(string p_Argument)
		{
			Page page = (Page)Page;
			if (!ValidatesPageControls || page.Applet.PageValidationMode == Welririx.UI.Web.PageValidationMode.None || page.ValidateControls()) page.InvokeApplet(this, Method);
		}
		protected override void Render(HtmlTextWriter w) { w.Write(Html.PostButton(this, Text, IsEnabled, ClientID)); }
	}
	#endregion

	#region Containers
	/// <summary>Accepts only the parsed children of type T (no whitespace literals).</summary>
	public class TypedContainer<T> : WebControls.WebControl where T : Control
	{
		public TypedContainer() : base(HtmlTextWriterTag.Div) { }
		protected override void AddParsedSubObject(object p_Obj) { if (p_Obj is T) base.AddParsedSubObject(p_Obj); }
	}

	[ParseChildren(false)]
	public class NavigationBar : TypedContainer<Button> { }

	[ParseChildren(false)]
	public class GroupArea : WebControls.Panel
	{
		public string Title { get; set; }
		protected override void RenderContents(HtmlTextWriter w)
		{
			if (!string.IsNullOrEmpty(Title)) w.Write("<h3>" + Html.Enc(Title) + "</h3>");
			base.RenderContents(w);
		}
	}

	[ParseChildren(false)]
	public class SearchGridLayout : WebControls.Panel { }

	[ParseChildren(false)]
	public class TextTemplate : WebControls.Panel { }

	/// <summary>A place a .ascx is swapped into (SwapView).</summary>
	public class UserControlContainer : WebControls.PlaceHolder
	{
		public void LoadView(string p_Url)
		{
			Controls.Clear();
			Control view = Page.LoadControl(p_Url);
			view.ID = ID + "_view";
			Controls.Add(view);
		}
	}

	/// <summary>A tab: its heading posts back as the tab and calls its Method with the tab's ID.</summary>
	[ParseChildren(false)]
	public class TabPage : WebControls.PlaceHolder, IPostBackEventHandler
	{
		public string Title { get; set; }
		public string Method { get; set; }
		public bool Hidden { get; set; }
		public void RaisePostBackEvent(string p_Argument) { ((Page)Page).InvokeApplet(Parent, Method, ID); }
	}

	/// <summary>Tabs; FillTab loads a .ascx into one tab, which is then the one shown.</summary>
	[ParseChildren(false)]
	public class TabPane : TypedContainer<TabPage>
	{
		public IEnumerable<TabPage> Tabs { get { return Controls.OfType<TabPage>(); } }
		public TabPage Selected { get { return Tabs.FirstOrDefault(t => t.Controls.Count > 0); } }
		public void Fill(TabPage p_Tab, string p_Url)
		{
			foreach (TabPage t in Tabs) t.Controls.Clear();
			Control view = Page.LoadControl(p_Url);
			view.ID = p_Tab.ID + "_view";
			p_Tab.Controls.Add(view);
		}
		protected override void Render(HtmlTextWriter w)
		{
			w.Write("<div class=\"tabs\" id=\"" + ClientID + "\">");
			foreach (TabPage t in Tabs.Where(x => !x.Hidden))
				w.Write(Html.PostButton(t, (t == Selected ? "[" + t.Title + "]" : t.Title), true, t.ClientID + "_head"));
			TabPage s = Selected;
			if (s != null) { w.Write("<div class=\"tabpage\">"); s.RenderControl(w); w.Write("</div>"); }
			w.Write("</div>");
		}
	}
	#endregion

	#region Grid
	/// <summary>A grid column: ID, bind path (the data column it shows) and heading.</summary>
	public class GridColumn : Control
	{
		public string Bind { get; set; }
		public string Moniker { get; set; }
		public string DisplayName { get; set; }
		public WebControls.Unit Width { get; set; }
		protected override void Render(HtmlTextWriter w) { }
	}

	public class GridColumnCollection : IEnumerable
	{
		private readonly Grid m_Grid;
		public GridColumnCollection(Grid p_Grid) { m_Grid = p_Grid; }
		public void InsertAt(int p_Index, GridColumn p_Column) { m_Grid.Controls.AddAt(Math.Min(p_Index, m_Grid.Controls.Count), p_Column); }
		public IEnumerator GetEnumerator() { return m_Grid.Controls.OfType<GridColumn>().GetEnumerator(); }
	}

	/// <summary>The grid's selection as the applet reads it: rows with cells by column ID, bind path or data column.</summary>
	public class GridState
	{
		public class GridCell { public object Value; }
		public class CellCollection
		{
			private readonly Dictionary<string, object> m_Cells;
			public CellCollection(Dictionary<string, object> p_Cells) { m_Cells = p_Cells; }
			public GridCell this[string p_Name] { get { object v; return new GridCell { Value = m_Cells.TryGetValue(p_Name, out v) ? v : null }; } }
			public GridCell GetByInternalColumnID(string p_Name) { return this[p_Name]; }
		}
		public class GridRow { public CellCollection Cells; }
		public List<GridRow> SelectedRows = new List<GridRow>();
		public List<GridColumn> Columns = new List<GridColumn>();
		public object SelectedKey;
	}

	[ParseChildren(false)]
	public class Grid : TypedContainer<GridColumn>, IValueControl, IPostBackDataHandler, IPostBackEventHandler
	{
		public string Moniker { get; set; }
		/// <summary>The data column whose value is the selected row's key.</summary>
		public string Key { get; set; }
		public bool MultiSelect { get; set; }
		public GridColumnCollection Columns { get { return new GridColumnCollection(this); } }
		private ArrayList Rows { get { return (ArrayList)ViewState["Rows"] ?? new ArrayList(); } set { ViewState["Rows"] = value; } }
		private string[] DataColumns { get { return (string[])ViewState["Cols"] ?? new string[0]; } set { ViewState["Cols"] = value; } }
		private int[] Selected { get { return (int[])ViewState["Sel"] ?? new int[0]; } set { ViewState["Sel"] = value; } }

		protected override void OnInit(EventArgs e) { base.OnInit(e); Page.RegisterRequiresPostBack(this); }

		/// <summary>Shows the data: a DataTable, or a FreeFormPager whose page is read now.</summary>
		public Result AddData(object p_Data)
		{
			Welririx.Core.Data.Paging.FreeFormPager pager = p_Data as Welririx.Core.Data.Paging.FreeFormPager;
			if (pager != null) ((Page)Page).Applet.GridSources[ID] = pager;
			System.Data.DataTable t = pager != null ? pager.GetPage() : p_Data as System.Data.DataTable;
			if (t == null) return new Result(this, 0, ResultSeverity.Error, "Grid " + ID + " cannot show " + p_Data);
			DataColumns = t.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToArray();
			ArrayList rows = new ArrayList();
			foreach (System.Data.DataRow r in t.Rows) rows.Add(r.ItemArray.Select(v => Html.Format(v)).ToArray());
			Rows = rows;
			Selected = new int[0];
			return Result.Success;
		}

		public object Value
		{
			get
			{
				GridState s = new GridState { Columns = Controls.OfType<GridColumn>().ToList() };
				string[] cols = DataColumns;
				foreach (int i in Selected.Where(i => i < Rows.Count))
				{
					string[] row = (string[])Rows[i];
					Dictionary<string, object> cells = new Dictionary<string, object>();
					for (int c = 0; c < cols.Length; c++) cells[cols[c]] = row[c];
					foreach (GridColumn gc in s.Columns)
						if (gc.Bind != null && cells.ContainsKey(gc.Bind)) cells[gc.ID] = cells[gc.Bind];
					s.SelectedRows.Add(new GridState.GridRow { Cells = new GridState.CellCollection(cells) });
					if (s.SelectedKey == null && Key != null && cells.ContainsKey(Key)) s.SelectedKey = cells[Key];
				}
				return s;
			}
			set { }
		}

		public bool LoadPostData(string p_Key, System.Collections.Specialized.NameValueCollection p_Posted)
		{
			string sel = p_Posted[UniqueID + "$sel"];
			Selected = sel == null ? new int[0] : sel.Split(',').Select(int.Parse).ToArray();
			if (p_Posted[UniqueID + "$sort"] != null) Page.RegisterRequiresRaiseEvent(this);
			return false;
		}
		public void RaisePostDataChangedEvent() { }

		/// <summary>A heading click sorts by that column through the grid's pager.</summary>
		public void RaisePostBackEvent(string p_Argument)
		{
			object src;
			string column = Page.Request.Form[UniqueID + "$sort"];
			if (column == null || !((Page)Page).Applet.GridSources.TryGetValue(ID, out src)) return;
			Welririx.Core.Data.Paging.FreeFormPager pager = (Welririx.Core.Data.Paging.FreeFormPager)src;
			bool asc = pager.CurrentSort == null || pager.CurrentSort.Length == 0 || pager.CurrentSort[0].Field != column || pager.CurrentSort[0].Direction != Welririx.Core.Data.Paging.OrderByDirection.Ascending;
			pager.CurrentSort = new[] { new Welririx.Core.Data.Paging.SortField { Field = column, Direction = asc ? Welririx.Core.Data.Paging.OrderByDirection.Ascending : Welririx.Core.Data.Paging.OrderByDirection.Descending } };
			Result res;
			try { res = AddData(pager); }
			catch (ResultException ex) { res = ex.Result; }
			((Page)Page).ShowResult(res);
		}

		protected override void Render(HtmlTextWriter w)
		{
			List<GridColumn> cols = Controls.OfType<GridColumn>().Where(c => c.Visible).ToList();
			string[] data = DataColumns;
			w.Write("<table class=\"grid\" id=\"" + ClientID + "\"><tr><th></th>");
			foreach (GridColumn c in cols)
				w.Write("<th><button type=\"submit\" name=\"" + UniqueID + "$sort\" value=\"" + c.ID + "\">" + Html.Enc(c.DisplayName ?? c.ID) + "</button></th>");
			w.Write("</tr>");
			ArrayList rows = Rows;
			for (int i = 0; i < rows.Count; i++)
			{
				string[] row = (string[])rows[i];
				w.Write("<tr><td><input type=\"" + (MultiSelect ? "checkbox" : "radio") + "\" name=\"" + UniqueID + "$sel\" value=\"" + i + "\"" + (Selected.Contains(i) ? " checked=\"checked\"" : "") + " /></td>");
				foreach (GridColumn c in cols)
				{
					int k = Array.IndexOf(data, c.Bind ?? c.ID);
					w.Write("<td>" + (k >= 0 ? Html.Enc(row[k]) : "") + "</td>");
				}
				w.Write("</tr>");
			}
			w.Write("</table>");
		}
	}
	#endregion

	/// <summary>Builds labels and text templates in code inside a group area.</summary>
	public class DynamicGUI
	{
		public enum ControlAlignment { Left, Center, Right }
		private readonly Control m_Root;
		private Control m_Parent;
		public DynamicGUI(Control p_Root) { m_Root = m_Parent = p_Root; }
		public void SetParent(string p_Id)
		{
			Control c = p_Id == m_Root.ID ? m_Root : Page.FindIn(m_Root, p_Id);
			if (c != null) m_Parent = c;
		}
		public Result AddTextTemplate(string p_Id, string p_Template, int p_Width, bool p_Bullets, int p_Column, int p_Row)
		{
			Control old = Page.FindIn(m_Root, p_Id);
			if (old != null) old.Parent.Controls.Remove(old);
			m_Parent.Controls.Add(new TextTemplate { ID = p_Id, CssClass = p_Bullets ? "bullet" : "line" });
			return Result.Success;
		}
		public Result AddLabel(string p_Id, string p_Text, string p_Css, bool p_Visible, ControlAlignment p_Align, bool p_Bold, int p_Width, string p_ToolTip)
		{
			m_Parent.Controls.Add(new Label { ID = p_Id, Text = p_Text, Visible = p_Visible, ToolTip = p_ToolTip });
			return Result.Success;
		}
	}
}
