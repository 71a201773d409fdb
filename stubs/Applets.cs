// Stand-in for the maker's applet runtime (Welririx.UI.Web): applets live in the ASP.NET session
// as a stack; each one records its view, its components, state values, swapped-in controls, tab
// fills and the commands, messages and callbacks waiting for its next render. Only the members
// the penalty applets call, plus what the stand-in entry and pages need to drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Security;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] p_Args);
}

namespace Welririx.UI.Web
{
	public enum PageValidationMode { All, None }

	public class ViewContext { public string SourceID { get; set; } }

	/// <summary>A message waiting for the next render; with a callback it asks Yes or No.</summary>
	public class PendingMessage
	{
		public string Text; public bool IsError; public EventDelegate Callback;
	}

	public abstract class VisualApplet
	{
		#region Runtime state
		private readonly Dictionary<string, object> m_State = new Dictionary<string, object>();
		private User m_User;
		public ComponentList CompList { get; private set; }
		/// <summary>The view shown for this applet and a number that changes whenever a view is set.</summary>
		public string ViewUrl { get; private set; }
		public int ViewVersion { get; private set; }
		public string ViewTitle { get; private set; }
		/// <summary>Containers and tabs loaded with a .ascx, kept until the view changes.</summary>
		public readonly Dictionary<string, string> Swaps = new Dictionary<string, string>();
		public readonly Dictionary<string, string[]> TabFills = new Dictionary<string, string[]>();
		public readonly List<Command> Commands = new List<Command>();
		public readonly List<PendingMessage> Messages = new List<PendingMessage>();
		public readonly Dictionary<string, object> GridSources = new Dictionary<string, object>();
		/// <summary>The form last posted to this view, replayed when the view is shown again after a child closes.</summary>
		public NameValueCollection SavedForm;
		public EventDelegate Callback;
		public EventDelegate MessageBoxCallback;
		public object[] PendingCallbackValues;
		public EventDelegate PendingCallback;
		public Page Page { get; set; }
		public ViewContext VContext { get; private set; }
		public PageValidationMode PageValidationMode { get; set; }
		public string DefaultTitle { get; set; }
		public bool PerformToWindow { get; set; }
		#endregion

		protected VisualApplet()
		{
			CompList = new ComponentList();
			VContext = new ViewContext();
		}

		public User CurrentUser { get { return m_User ?? (m_User = User.Current); } }
		public StringTable Strings { get { return ServerApplication.Strings; } }
		protected string PagePath { get { return "~"; } }
		protected virtual string PageUrl { get { return NullDefault.StringDefault; } }

		#region Overridables
		protected virtual Result SetDefaultValues() { return Result.Success; }
		protected virtual void CleanUpStateSettings() { }
		public virtual Result InitView() { return SetViewPage(PageUrl); }
		protected virtual Result InitialLoad() { return Result.Success; }
		protected virtual Result InitialLoad(string p_UCCID) { return Result.Success; }
		/// <summary>A view built in code, for applets that have no .ascx.</summary>
		public virtual System.Web.UI.Control CreateView() { return null; }
		/// <summary>The host's Close: closes this applet without a result.</summary>
		public Result OnCancel() { return CloseModalView(false); }
		/// <summary>The host's Close for a child whose own view has none: closes it and calls back its opener.</summary>
		public Result OnHostClose() { return CloseModalView(true); }
		#endregion

		#region Runtime entry points (called by the stand-in pages and entry)
		public Result Start() { CleanUpStateSettings(); return SetDefaultValues(); }
		public Result RunInitialLoad() { return InitialLoad(); }
		public Result RunInitialLoad(string p_UCCID) { return InitialLoad(p_UCCID); }

		/// <summary>Calls a public method of the applet by name, with the arguments if it takes params object[].</summary>
		public Result Invoke(string p_Method, params object[] p_Args)
		{
			MethodInfo m = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(x => x.Name == p_Method && (x.GetParameters().Length == 0 || (x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(object[]))));
			if (m == null) return new Result(this, 0, ResultSeverity.Error, "No method " + p_Method + " on " + GetType().Name + ".");
			try
			{
				return m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { p_Args ?? new object[0] }) as Result ?? Result.Success;
			}
			catch (TargetInvocationException ex)
			{
				return new Result(this, 0, ResultSeverity.Exception, "System error in " + p_Method + ": " + ex.InnerException.Message);
			}
		}
		#endregion

		#region Views
		protected Result SetViewPage(string p_Url)
		{
			ViewUrl = p_Url;
			ViewVersion++;
			Swaps.Clear();
			TabFills.Clear();
			Commands.Clear();
			GridSources.Clear();
			SavedForm = null;
			return Result.Success;
		}
		protected Result OpenWindow(string p_Url, int p_Width, int p_Height) { return SetViewPage(p_Url); }
		protected Result OpenModalWindow(string p_Url, int p_Width, int p_Height, string p_Title)
		{
			ViewTitle = p_Title;
			return SetViewPage(p_Url);
		}

		/// <summary>Loads a .ascx into a container of the current page and runs InitialLoad for it.</summary>
		protected Result SwapView(string p_ContainerId, string p_Url)
		{
			UserControlContainer ucc = FindControl(p_ContainerId) as UserControlContainer;
			if (ucc == null) return new Result(this, 0, ResultSeverity.Error, "Container " + p_ContainerId + " not found.");
			Swaps[ucc.ID] = p_Url;
			ucc.LoadView(p_Url);
			return InitialLoad(ucc.ID);
		}

		/// <summary>Loads a .ascx into a tab of a tab pane and shows that tab.</summary>
		protected Result FillTab(string p_TabPaneId, string p_TabId, string p_Url)
		{
			TabPane pane = FindControl(p_TabPaneId) as TabPane;
			if (pane == null) return new Result(this, 0, ResultSeverity.Error, "Tab pane " + p_TabPaneId + " not found.");
			TabPage tab = pane.Tabs.FirstOrDefault(t => t.ID == p_TabId);
			if (tab == null) return new Result(this, 0, ResultSeverity.Error, "Tab " + p_TabId + " not found.");
			TabFills[pane.ID] = new[] { p_TabId, p_Url };
			pane.Fill(tab, p_Url);
			return Result.Success;
		}

		/// <summary>Creates the child applet by moniker, pushes it and calls its InitView with the arguments.</summary>
		protected Result CallChildApplet(string p_Moniker, EventDelegate p_Callback, params object[] p_Args)
		{
			VisualApplet child = ServerApplication.NewComponent(p_Moniker, CurrentUser) as VisualApplet;
			if (child == null) return new Result(this, 0, ResultSeverity.Error, "Applet " + p_Moniker + " not found.");
			Result res = child.Start();
			if (!res.IsSuccess) return res;
			child.Callback = p_Callback;
			AppletSession.Push(child);
			res += child.InitViewWith(p_Args);
			if (!res.IsSuccess) AppletSession.Pop(child);
			return res;
		}

		/// <summary>Calls the InitView overload whose parameters take the arguments.</summary>
		public Result InitViewWith(object[] p_Args)
		{
			p_Args = p_Args ?? new object[0];
			foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name == "InitView"))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != p_Args.Length) continue;
				object[] values = new object[ps.Length];
				bool fits = true;
				for (int i = 0; i < ps.Length && fits; i++)
					fits = ArgumentConverter.TryConvert(p_Args[i], ps[i].ParameterType, out values[i]);
				if (fits)
				{
					try { return (Result)m.Invoke(this, values); }
					catch (TargetInvocationException ex) { return new Result(this, 0, ResultSeverity.Exception, "System error in InitView: " + ex.InnerException.Message); }
				}
			}
			return new Result(this, 0, ResultSeverity.Error, "No InitView of " + GetType().Name + " takes these arguments.");
		}

		/// <summary>Closes this (child) applet; with ok its caller's callback gets the values.</summary>
		protected Result CloseModalView(bool p_Ok, params object[] p_Values)
		{
			VisualApplet parent = AppletSession.Pop(this);
			if (parent != null && p_Ok && Callback != null)
			{
				parent.PendingCallback = Callback;
				parent.PendingCallbackValues = p_Values;
			}
			return Result.Success;
		}

		protected Result OpenMessageBox(string p_Message, CmdShowMessageBox.MessageBoxType p_Type)
		{
			Messages.Add(new PendingMessage { Text = p_Message, IsError = p_Type == CmdShowMessageBox.MessageBoxType.Error });
			return Result.Success;
		}
		protected Result OpenMessageBox(string p_Message, EventDelegate p_Callback, CmdShowMessageBox.MessageBoxButton p_Buttons)
		{
			Messages.Add(new PendingMessage { Text = p_Message, Callback = p_Buttons == CmdShowMessageBox.MessageBoxButton.YesNo ? p_Callback : null });
			return Result.Success;
		}
		#endregion

		#region State
		protected void SaveStateValue(string p_Key, object p_Value) { m_State[p_Key] = p_Value; }
		protected object GetStateValue(string p_Key) { object o; return m_State.TryGetValue(p_Key, out o) ? o : null; }
		protected void ClearStateValue(string p_Key) { m_State.Remove(p_Key); }
		#endregion

		#region Components
		protected object NewComponent(string p_Moniker, User p_User) { return ServerApplication.NewComponent(p_Moniker, p_User); }
		protected T NewComponent<T>(User p_User) where T : class { return ServerApplication.NewComponent<T>(p_User); }
		protected Result LoadLocalString(ref string p_Value, string p_Id) { return Strings.LoadLocalString(ref p_Value, this, p_Id); }
		#endregion

		#region Controls
		protected string GetDecoratedName(string p_Id) { return p_Id; }
		public System.Web.UI.Control FindControl(string p_Id) { return Page == null ? null : Page.FindById(p_Id); }
		protected T FindControl<T>(string p_Id) where T : class { return FindControl(p_Id) as T; }
		protected object GetControlValue(string p_Id)
		{
			IValueControl c = FindControl(p_Id) as IValueControl;
			return c == null ? null : c.Value;
		}
		protected object GetControlValueContaining(string p_Id) { return GetControlValue(p_Id); }
		protected T GetControlValContaining<T>(string p_Id) where T : class { return GetControlValue(p_Id) as T; }
		protected Result SetControlValue(string p_Id, object p_Value)
		{
			IValueControl c = FindControl(p_Id) as IValueControl;
			if (c == null) return new Result(this, 0, ResultSeverity.Error, "Control " + p_Id + " not found.");
			c.Value = p_Value;
			if (c is IBindable) Controls.Binder.Write(CompList, ((IBindable)c).Bind, c.Value);
			return Result.Success;
		}
		protected Result SetControlValueContaining(string p_Id, object p_Value) { return SetControlValue(p_Id, p_Value); }
		protected Result SetControlAttribute(string p_Id, string p_Attribute, object p_Value)
		{
			return Page.AddCommand(new CmdSetControlAttribute(p_Id, p_Attribute, p_Value));
		}
		protected Result SetControlAttribute(string p_Id, string p_Property, string p_Attribute, string p_Value)
		{
			return Page.AddCommand(new CmdSetControlAttribute(p_Id, p_Property, p_Value));
		}
		/// <summary>Checks the required and typed edit boxes of the page; the failures show as validation messages.</summary>
		protected bool ValidatePageControls() { return Page == null || Page.ValidateControls(); }
		#endregion
	}

	public class ChildVisualApplet : VisualApplet { }

	/// <summary>An applet shown inside a host program's page (the task scheduler's condition page).</summary>
	public class ContainedVisualApplet : VisualApplet
	{
		public virtual Result OnValidate() { return Result.Success; }

		/// <summary>The scheduler's OK: validate, take the condition and show the configuration it stores.</summary>
		public Result OnTaskOk()
		{
			Result res = OnValidate();
			Welririx.Core.BatchProcessing.ICalendarBasedTaskApplet task = this as Welririx.Core.BatchProcessing.ICalendarBasedTaskApplet;
			if (res.IsSuccess && task != null)
			{
				object condition;
				res += task.GetCondition(0, out condition);
				if (res.IsSuccess)
					res += OpenMessageBox("Task condition saved: " + task.TaskConfig, CmdShowMessageBox.MessageBoxType.Information);
			}
			return res;
		}
	}

	/// <summary>An info viewer: steps through the rows of its component's table.</summary>
	public class InfoViewerApplet : VisualApplet
	{
		private string m_CompId;
		private object m_Key;

		protected Result InitInfoViewer(object p_Key, string p_CompId)
		{
			m_Key = p_Key;
			m_CompId = p_CompId;
			return Result.Success;
		}

		public virtual Result InfoNextButtonClicked(object p_Key, bool p_WindowClosed) { return Step(p_Key, true); }
		public virtual Result InfoPreviousButtonClicked(object p_Key, bool p_WindowClosed) { return Step(p_Key, false); }

		public Result OnInfoNext() { return InfoNextButtonClicked(CurrentKey(), false); }
		public Result OnInfoPrevious() { return InfoPreviousButtonClicked(CurrentKey(), false); }

		/// <summary>The key of the component, or the key held when InitInfoViewer named no component.</summary>
		private object CurrentKey()
		{
			object comp = m_CompId == null ? null : CompList.GetByID(m_CompId);
			return comp == null ? m_Key : comp.GetType().GetProperty(comp.GetType().Name + "Key").GetValue(comp, null);
		}

		/// <summary>Moves the component to the neighbouring key in its table and loads it; key 1 is "none".</summary>
		private Result Step(object p_Key, bool p_Next)
		{
			object comp = CompList.GetByID(m_CompId);
			if (comp == null) return new Result(this, 0, ResultSeverity.Error, "No component to step.");
			string table = comp.GetType().Name, key = table + "Key";
			object next = Db.Scalar(p_Next
				? "SELECT MIN(" + key + ") FROM " + table + " WHERE " + key + " > @p0"
				: "SELECT MAX(" + key + ") FROM " + table + " WHERE " + key + " < @p0 AND " + key + " > 1", Converter.CastToInt(p_Key));
			if (next == null || next == DBNull.Value)
				return new Result(this, 0, ResultSeverity.Warning, p_Next ? "This is the last record." : "This is the first record.");
			comp.GetType().GetProperty(key).SetValue(comp, Converter.CastToInt(next), null);
			m_Key = next;
			return ((IComponent)comp).LoadByKey();
		}
	}

	/// <summary>Turns the stand-in entry's text arguments into InitView parameter values.</summary>
	public static class ArgumentConverter
	{
		public static bool TryConvert(object p_Value, Type p_Type, out object p_Result)
		{
			p_Result = null;
			if (p_Value == null) return !p_Type.IsValueType;
			if (p_Type.IsInstanceOfType(p_Value)) { p_Result = p_Value; return true; }
			string s = p_Value as string;
			if (s == null) return false;
			try
			{
				if (p_Type == typeof(int)) { int i; bool ok = int.TryParse(s, out i); p_Result = i; return ok; }
				if (p_Type == typeof(bool)) { bool b; bool ok = bool.TryParse(s, out b); p_Result = b; return ok; }
				if (p_Type == typeof(DateTime)) { DateTime d; bool ok = DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d); p_Result = d; return ok; }
				if (p_Type.IsEnum)
				{
					if (s.Length == 1 && Enum.IsDefined(p_Type, Enum.ToObject(p_Type, (int)s[0]))) { p_Result = Enum.ToObject(p_Type, (int)s[0]); return true; }
					p_Result = Enum.Parse(p_Type, s, true); return true;
				}
				if (p_Type == typeof(ArrayList) && s.StartsWith("lineitems:"))
				{
					p_Result = new ArrayList(s.Substring(10).Split(',').Select(k => (object)long.Parse(k)).ToList());
					return true;
				}
				int colon = s.IndexOf(':');
				if (p_Type.IsInterface && colon > 0)
				{
					// "bill:7" loads the Bill with key 7 through its component.
					string kind = s.Substring(0, colon);
					object comp = ServerApplication.NewComponent("Welririx.Billing." + char.ToUpper(kind[0]) + kind.Substring(1).Replace("item", "Item"), null);
					if (comp == null || !p_Type.IsInstanceOfType(comp)) return false;
					PropertyInfo key = comp.GetType().GetProperty(comp.GetType().Name + "Key");
					key.SetValue(comp, Convert.ChangeType(s.Substring(colon + 1), key.PropertyType), null);
					Result res = ((IComponent)comp).LoadByKey();
					p_Result = comp;
					return res.IsSuccess && !res.IsNoDataFound;
				}
				if (p_Type == typeof(string) || p_Type == typeof(object)) { p_Result = s; return true; }
			}
			catch (Exception) { }
			return false;
		}
	}

	/// <summary>The applets of one browser session, as a stack: a popup sits on its caller.</summary>
	public static class AppletSession
	{
		private const string c_Key = "Welririx.Applets";
		public static List<VisualApplet> Stack
		{
			get
			{
				HttpSessionStateWrapper s = new HttpSessionStateWrapper(HttpContext.Current.Session);
				List<VisualApplet> list = s[c_Key] as List<VisualApplet>;
				if (list == null) s[c_Key] = list = new List<VisualApplet>();
				return list;
			}
		}
		public static VisualApplet Top { get { return Stack.LastOrDefault(); } }
		public static void Push(VisualApplet p_Applet) { Stack.Add(p_Applet); }
		/// <summary>Removes the applet and gives the one below it.</summary>
		public static VisualApplet Pop(VisualApplet p_Applet)
		{
			int i = Stack.IndexOf(p_Applet);
			if (i < 0) return null;
			Stack.RemoveRange(i, Stack.Count - i);
			// Its messages still show: on its caller, or on the start page.
			(Top == null ? Orphans : Top.Messages).AddRange(p_Applet.Messages);
			p_Applet.Messages.Clear();
			return Top;
		}
		/// <summary>Messages of closed applets that had no caller.</summary>
		public static List<PendingMessage> Orphans
		{
			get
			{
				HttpSessionStateWrapper s = new HttpSessionStateWrapper(HttpContext.Current.Session);
				List<PendingMessage> list = s[c_Key + ".Messages"] as List<PendingMessage>;
				if (list == null) s[c_Key + ".Messages"] = list = new List<PendingMessage>();
				return list;
			}
		}
	}
}
