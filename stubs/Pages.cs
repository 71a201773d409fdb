// Stand-in for the maker's page classes and host program: the page base that hands the current
// applet its page, writes posted values into the components, calls the clicked control's applet
// method and applies commands before render; a host page built in code for .ascx views; and the
// entry (/applet.axd) that opens an applet by moniker with InitView arguments, or lists them.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
	public class Page : System.Web.UI.Page
	{
		private int m_Version;
		private bool m_Navigated;
		private readonly LiteralControl m_MessageArea = new LiteralControl();

		public VisualApplet Applet { get; private set; }

		protected override NameValueCollection DeterminePostBackMode()
		{
			Applet = AppletSession.Top;
			if (Applet != null && Request.HttpMethod == "GET" && Applet.SavedForm != null)
			{
				// The view is shown again after a child closed: replay its last form as a postback.
				// The base marks the request's collection as this page's, which lets the view state load.
				base.DeterminePostBackMode();
				NameValueCollection form = Applet.SavedForm;
				Applet.SavedForm = null;
				return form;
			}
			return base.DeterminePostBackMode();
		}

		protected override void OnPreInit(EventArgs e)
		{
			Applet = AppletSession.Top;
			Applet.Page = this;
			m_Version = Applet.ViewVersion;
			base.OnPreInit(e);
		}

		/// <summary>Loads the tabs and containers filled earlier, so their posted values come back.</summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Added at the same place on every request, so the form's view state keeps its order.
			((Control)Form ?? this).Controls.AddAt(0, m_MessageArea);
			// A child applet's own page has no way to close: it gets the host window's Close.
			if (!(this is HostPage) && AppletSession.Stack.IndexOf(Applet) > 0)
				((Control)Form ?? this).Controls.Add(new Button { ID = "HostCloseButton", Text = "Close", Method = "OnHostClose" });
			foreach (string[] fill in Applet.TabFills.Select(kv => new[] { kv.Key, kv.Value[0], kv.Value[1] }).ToList())
			{
				TabPane pane = FindById(fill[0]) as TabPane;
				TabPage tab = pane == null ? null : pane.Tabs.FirstOrDefault(t => t.ID == fill[1]);
				if (tab != null) pane.Fill(tab, fill[2]);
			}
			foreach (var swap in Applet.Swaps.ToList())
			{
				UserControlContainer ucc = FindById(swap.Key) as UserControlContainer;
				if (ucc != null) ucc.LoadView(swap.Value);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (IsPostBack)
			{
				foreach (IBindable c in All<IBindable>().Where(c => !string.IsNullOrEmpty(c.Bind)))
					Binder.Write(Applet.CompList, c.Bind, c.Value);
			}
			else
			{
				ShowResult(Applet.RunInitialLoad());
				TabPane pane = All<TabPane>().FirstOrDefault();
				TabPage first = pane == null ? null : pane.Tabs.FirstOrDefault(t => !t.Hidden && !string.IsNullOrEmpty(t.Method));
				if (pane != null && pane.Selected == null && first != null) InvokeApplet(pane, first.Method, first.ID);
			}
			if (Applet.PendingCallback != null)
			{
				Welririx.UI.Web.Events.EventDelegate callback = Applet.PendingCallback;
				object[] values = Applet.PendingCallbackValues;
				Applet.PendingCallback = null;
				ShowResult(callback(values));
			}
			string answer = Request.Form["__msgbox"];
			if (IsPostBack && answer != null && Applet.MessageBoxCallback != null)
			{
				Welririx.UI.Web.Events.EventDelegate callback = Applet.MessageBoxCallback;
				Applet.MessageBoxCallback = null;
				ShowResult(callback(answer));
			}
			NavigateIfChanged();
		}

		/// <summary>Calls the applet method a control names, shows its result and follows a change of view.</summary>
		public void InvokeApplet(Control p_Source, string p_Method, params object[] p_Args)
		{
			if (m_Navigated || string.IsNullOrEmpty(p_Method)) return;
			Applet.VContext.SourceID = p_Source.ID;
			ShowResult(Applet.Invoke(p_Method, p_Args));
			NavigateIfChanged();
		}

		public void ShowResult(Result p_Result)
		{
			foreach (Result.Entry e in p_Result.Entries.Where(x => x.Severity >= ResultSeverity.Warning))
				Applet.Messages.Add(new PendingMessage { Text = e.Message + (e.Severity == ResultSeverity.ApplicationError ? " (code " + e.Code + ")" : ""), IsError = e.Severity >= ResultSeverity.ApplicationError });
		}

		/// <summary>A new view or another applet on top: keep this form for a later replay and send the browser on.</summary>
		private void NavigateIfChanged()
		{
			if (m_Navigated || (AppletSession.Top == Applet && Applet.ViewVersion == m_Version)) return;
			if (Applet.ViewVersion == m_Version && AppletSession.Stack.Contains(Applet))
			{
				NameValueCollection form = new NameValueCollection(Request.Form);
				foreach (string k in form.AllKeys.Where(k => k == null || k.StartsWith("__EVENT") || k == "__msgbox" || k.EndsWith("$sort")).ToList()) form.Remove(k);
				Applet.SavedForm = form;
			}
			m_Navigated = true;
			Response.Redirect(AppletSession.Top == null ? "applet.axd" : "applet.axd?view=" + AppletSession.Stack.Count + "." + AppletSession.Top.ViewVersion, false);
			Context.ApplicationInstance.CompleteRequest();
		}

		public Result AddCommand(Command p_Command)
		{
			if (p_Command.Key != null) Applet.Commands.RemoveAll(c => c.Key == p_Command.Key);
			Applet.Commands.Add(p_Command);
			return Result.Success;
		}

		/// <summary>Required and typed edit boxes that are shown and enabled; failures become validation messages.</summary>
		public bool ValidateControls()
		{
			bool ok = true;
			foreach (EditBox b in All<EditBox>().Where(x => x.Enabled && IsShown(x)))
			{
				string v = b.Text.Trim(), error = null;
				DateTime d; decimal n;
				if (b.Required && v == "") error = "A value is required.";
				else if (v != "" && b.DataType == "DateTime" && !DateTime.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d)) error = "Enter a date and time.";
				else if (v != "" && (b.DataType == "Integer" || b.DataType == "Decimal") && !decimal.TryParse(v, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out n)) error = "Enter a number.";
				if (error != null) { ok = false; Applet.Messages.Add(new PendingMessage { Text = (b.LabelText != "" ? b.LabelText : b.ID) + " " + error, IsError = true }); }
			}
			return ok;
		}

		private static bool IsShown(Control c) { for (; c != null; c = c.Parent) if (!c.Visible) return false; return true; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (m_Navigated) return;
			foreach (IBindable c in All<IBindable>())
			{
				object v;
				if (Binder.TryRead(Applet.CompList, c.Bind, out v)) c.Value = v;
			}
			foreach (Command c in Applet.Commands.ToList()) c.Apply(this);
			Applet.Commands.RemoveAll(c => !c.Lasting);
			StringBuilder html = new StringBuilder("<div id=\"messages\">");
			string title = Applet.ViewTitle ?? Applet.DefaultTitle;
			if (!string.IsNullOrEmpty(title)) html.Append("<h2>" + HttpUtility.HtmlEncode(title) + "</h2>");
			foreach (PendingMessage m in Applet.Messages)
			{
				html.Append("<p class=\"" + (m.IsError ? "error" : "message") + "\">" + HttpUtility.HtmlEncode(m.Text) + "</p>");
				if (m.Callback != null)
				{
					Applet.MessageBoxCallback = m.Callback;
					html.Append("<button type=\"submit\" name=\"__msgbox\" value=\"Yes\">Yes</button> <button type=\"submit\" name=\"__msgbox\" value=\"No\">No</button>");
				}
			}
			Applet.Messages.Clear();
			m_MessageArea.Text = html.Append("</div>").ToString();
		}

		protected override void Render(HtmlTextWriter w) { if (!m_Navigated) base.Render(w); }

		public System.Collections.Generic.IEnumerable<T> All<T>() where T : class { return Descendants(this).OfType<T>(); }
		private static System.Collections.Generic.IEnumerable<Control> Descendants(Control p_Root)
		{
			foreach (Control c in p_Root.Controls)
			{
				yield return c;
				foreach (Control d in Descendants(c)) yield return d;
			}
		}

		/// <summary>Finds a control anywhere on the page by ID, client ID or unique ID.</summary>
		public Control FindById(string p_Id) { return FindIn(this, p_Id); }
		public static Control FindIn(Control p_Root, string p_Id)
		{
			if (string.IsNullOrEmpty(p_Id)) return null;
			return Descendants(p_Root).FirstOrDefault(c => c.ID == p_Id) ?? Descendants(p_Root).FirstOrDefault(c => c.ID != null && (c.ClientID == p_Id || c.UniqueID == p_Id));
		}
	}

	public class InfoViewerPage : Page { }

	/// <summary>The host program's page for an applet whose view is a .ascx: form, messages, the view and its navigation bar.</summary>
	public class HostPage : Page
	{
		protected override void FrameworkInitialize()
		{
			base.FrameworkInitialize();
			VisualApplet applet = AppletSession.Top;
			AppRelativeVirtualPath = "~/applet.axd";
			HtmlForm form = new HtmlForm { ID = "form1" };
			Controls.Add(new LiteralControl("<!DOCTYPE html><html><head><title>" + HttpUtility.HtmlEncode(applet.GetType().Name) + "</title></head><body>"));
			Controls.Add(form);
			Controls.Add(new LiteralControl("</body></html>"));
			Control view = applet.CreateView() ?? LoadControl(applet.ViewUrl);
			view.ID = "view";
			form.Controls.Add(view);
			NavigationBar bar = new NavigationBar();
			if (applet is Welririx.Search.SearchApplet)
			{
				bar.ID = "SearchDefaultNavBar";
				bar.Controls.Add(new Button { ID = "SearchSearchButton", Text = "Search", Method = "PerformSearch" });
				bar.Controls.Add(new Button { ID = "SearchSelectButton", Text = "Select", Method = "OnSelect" });
				bar.Controls.Add(new Button { ID = "SearchPrintButton", Text = "Print", Method = "OnPrint" });
				// A grid that names an info viewer opens its selected row there.
				Grid grid = All<Grid>().FirstOrDefault();
				if (grid != null && grid.Attributes["InfoViewer"] != null) bar.Controls.Add(new Button { ID = "SearchOpenButton", Text = "Open", Method = "OnOpen" });
			}
			else
			{
				bar.ID = "HostNavBar";
				if (applet is ICalendarBasedTaskApplet) bar.Controls.Add(new Button { ID = "btnOK", Text = "OK", Method = "OnTaskOk" });
			}
			bar.Controls.Add(new Button { ID = "HostCloseButton", Text = "Close", Method = "OnCancel" });
			form.Controls.Add(bar);
		}
	}
}

namespace Welririx.UI.Web
{
	/// <summary>The host's entry: /applet.axd?name=Moniker&amp;arg=..&amp;arg=.. opens an applet; /applet.axd shows the current view.</summary>
	public class AppletHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
	{
		public bool IsReusable { get { return false; } }

		public void ProcessRequest(HttpContext p_Context)
		{
			BatchManagerProxy.StartPolling();
			string name = p_Context.Request.QueryString["name"];
			string error = null;
			if (name != null)
			{
				AppletSession.Stack.Clear();
				VisualApplet applet = ServerApplication.NewComponent(name, null) as VisualApplet;
				Result res = applet == null ? new Result(null, 0, ResultSeverity.Error, "No applet " + name + ".") : applet.Start();
				if (res.IsSuccess)
				{
					AppletSession.Push(applet);
					ICalendarBasedTaskApplet task = applet as ICalendarBasedTaskApplet;
					res += task != null ? task.InitViewEx(1, NullDefault.StringDefault, p_Context.Request.QueryString["config"] ?? NullDefault.StringDefault)
						: applet.InitViewWith(p_Context.Request.QueryString.GetValues("arg") ?? new string[0]);
				}
				if (res.IsSuccess) { p_Context.Response.Redirect("applet.axd", false); return; }
				AppletSession.Stack.Clear();
				error = res.Message;
			}
			VisualApplet top = AppletSession.Top;
			if (top == null || string.IsNullOrEmpty(top.ViewUrl)) { StartPage(p_Context, error); return; }
			if (top.ViewUrl.EndsWith(".aspx"))
			{
				string path = VirtualPathUtility.ToAbsolute(top.ViewUrl);
				PageParser.GetCompiledPageInstance(path, p_Context.Server.MapPath(path), p_Context).ProcessRequest(p_Context);
			}
			else
			{
				new HostPage().ProcessRequest(p_Context);
			}
		}

		/// <summary>Lists the project's applets, a form for each InitView they offer.</summary>
		private static void StartPage(HttpContext p_Context, string p_Error)
		{
			StringBuilder html = new StringBuilder("<!DOCTYPE html><html><head><title>Penalty module</title></head><body><h1>Penalty module</h1>");
			if (p_Error != null) html.Append("<p class=\"error\">" + HttpUtility.HtmlEncode(p_Error) + "</p>");
			foreach (PendingMessage m in AppletSession.Orphans) html.Append("<p class=\"" + (m.IsError ? "error" : "message") + "\">" + HttpUtility.HtmlEncode(m.Text) + "</p>");
			AppletSession.Orphans.Clear();
			html.Append("<p>Arguments: a run type by its letter (P penalty run, O one-off, R reversal, M projected, W waive); a date as yyyy-MM-dd; an account, bill or line item as account:KEY, bill:KEY, lineitem:KEY, several line items as lineitems:KEY,KEY.</p>");
			Assembly project = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Welririx.Billing")
				?? Assembly.Load("Welririx.Billing");
			foreach (Type t in project.GetTypes().Where(x => typeof(VisualApplet).IsAssignableFrom(x) && !x.IsAbstract).OrderBy(x => x.Name))
			{
				html.Append("<h3>" + t.Name + "</h3>");
				if (typeof(ICalendarBasedTaskApplet).IsAssignableFrom(t))
				{
					html.Append("<form action=\"applet.axd\"><input type=\"hidden\" name=\"name\" value=\"" + t.FullName + "\" />Saved condition (empty for a new one): <input name=\"config\" size=\"60\" /> <button type=\"submit\">Open</button></form>");
					continue;
				}
				MethodInfo[] views = t.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name == "InitView" && x.DeclaringType.Assembly == project).ToArray();
				// An applet that works on an account, bill or line item(s) is offered only with one:
				// its other overloads are helpers that the item overloads call after saving the item.
				bool items = views.Any(TakesItem);
				foreach (MethodInfo m in views.Where(v => !items || TakesItem(v)))
				{
					html.Append("<form action=\"applet.axd\"><input type=\"hidden\" name=\"name\" value=\"" + t.FullName + "\" />");
					foreach (ParameterInfo p in m.GetParameters())
						html.Append(p.Name + " (" + p.ParameterType.Name + "): <input name=\"arg\" /> ");
					html.Append("<button type=\"submit\">Open</button></form>");
				}
			}
			p_Context.Response.ContentType = "text/html";
			p_Context.Response.Write(html.Append("</body></html>").ToString());
		}

		private static bool TakesItem(MethodInfo p_View)
		{
			return p_View.GetParameters().Any(p => p.ParameterType.IsInterface || p.ParameterType == typeof(System.Collections.ArrayList));
		}
	}
}
