using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Welririx.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
	/// <summary>One database file for the test run: the started site and the rule tests use it; each test makes it anew.</summary>
	public static class TestDb
	{
		public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welririx-test-" + Process.GetCurrentProcess().Id + ".db");

		public static void Reset()
		{
			Db.DatabasePath = Path;
			if (File.Exists(Path)) File.Delete(Path);
			Db.EnsureCreated();
		}

		public static object Scalar(string p_Sql, params object[] p_Args) { return Db.Scalar(p_Sql, p_Args); }
	}

	/// <summary>The site started by start.sh on a free loopback port, stopped after the tests.</summary>
	public class SiteFixture : IDisposable
	{
		private readonly Process m_Process;
		public string BaseUrl { get; private set; }

		public SiteFixture()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(System.IO.Path.Combine(root, "start.sh"))) root = System.IO.Path.GetDirectoryName(root);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			TestDb.Reset();
			ProcessStartInfo start = new ProcessStartInfo("bash", "start.sh " + port) { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true };
			start.EnvironmentVariables["WELRIRIX_DB"] = TestDb.Path;
			m_Process = Process.Start(start);
			BaseUrl = "http://127.0.0.1:" + port + "/";
			for (int i = 0; i < 120; i++)
			{
				try { using (HttpClient c = new HttpClient()) if (c.GetAsync(BaseUrl + "applet.axd").Result.IsSuccessStatusCode) return; }
				catch (AggregateException) { }
				Thread.Sleep(500);
			}
			throw new InvalidOperationException("The site did not start.");
		}

		public void Dispose()
		{
			Process.Start("kill", "-TERM " + m_Process.Id).WaitForExit();
			m_Process.WaitForExit(10000);
			File.Delete(TestDb.Path);
		}
	}

	/// <summary>Drives the screens as a browser does: GET, then POST the form back with its fields and the clicked control.</summary>
	public class Browser
	{
		private readonly HttpClient m_Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
		private readonly string m_Base;
		public string Html { get; private set; }
		public Browser(SiteFixture p_Site) { m_Base = p_Site.BaseUrl; }

		public Browser Open(string p_Url) { Html = m_Client.GetStringAsync(m_Base + p_Url).Result; return this; }

		/// <summary>Posts the form with the given values (by control ID) as a click on the control with that ID.</summary>
		public Browser Click(string p_Id, params string[] p_Values)
		{
			Dictionary<string, string> form = Fields();
			for (int i = 0; i + 1 < p_Values.Length; i += 2) form[Name(p_Values[i])] = p_Values[i + 1];
			// A button posts its control as __EVENTTARGET; a check box or radio list's script posts its name.
			form["__EVENTTARGET"] = Regex.Matches(Html, "name=\"__EVENTTARGET\" value=\"([^\"]*)\"").Cast<Match>()
				.Select(m => m.Groups[1].Value).FirstOrDefault(v => v == p_Id || v.EndsWith("$" + p_Id)) ?? Name(p_Id);
			return Post(form);
		}

		/// <summary>Posts the form with a plain submit button (name=value), such as a message box answer.</summary>
		public Browser Submit(string p_Name, string p_Value)
		{
			Dictionary<string, string> form = Fields();
			form[p_Name] = p_Value;
			return Post(form);
		}

		private Browser Post(Dictionary<string, string> p_Form)
		{
			HttpResponseMessage r = m_Client.PostAsync(m_Base + "applet.axd", new FormUrlEncodedContent(p_Form)).Result;
			Html = r.Content.ReadAsStringAsync().Result;
			Assert.True(r.IsSuccessStatusCode, Html);
			return this;
		}

		private string Name(string p_Id)
		{
			return Regex.Matches(Html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).FirstOrDefault(n => n == p_Id || n.EndsWith("$" + p_Id)) ?? p_Id;
		}

		/// <summary>The enabled inputs and selects of the page, as the browser would post them.</summary>
		public Dictionary<string, string> Fields()
		{
			Dictionary<string, string> f = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input ([^>]*)>"))
			{
				Dictionary<string, string> a = Regex.Matches(m.Groups[1].Value, "([\\w-]+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(x => x.Groups[1].Value, x => WebUtility.HtmlDecode(x.Groups[2].Value));
				string type = a.ContainsKey("type") ? a["type"] : "text";
				if (!a.ContainsKey("name") || a.ContainsKey("disabled") || ((type == "checkbox" || type == "radio") && !a.ContainsKey("checked"))) continue;
				f[a["name"]] = a.ContainsKey("value") ? a["value"] : "on";
			}
			foreach (Match m in Regex.Matches(Html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				Match sel = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected");
				f[m.Groups[1].Value] = sel.Success ? WebUtility.HtmlDecode(sel.Groups[1].Value) : "";
			}
			return f;
		}

		/// <summary>The value of an edit box by its ID.</summary>
		public string Value(string p_Id) { string v; return Fields().TryGetValue(Name(p_Id), out v) ? v : null; }

		/// <summary>The page as text, without tags.</summary>
		public string Text { get { return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "<[^>]+>", " "), "\\s+", " ")); } }
	}
}
