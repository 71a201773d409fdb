/*
 * Drive the module's screens over HTTP against one started site, and check both the rendered page
 * and the database. Each test opens an applet URL through Browser, posts clicks and field values,
 * and reads back page text or form values. The constructor's TestDb.Reset gives every test a fresh
 * database, and the site reads the same file. Some tests seed runs directly with Penalty or
 * BatchSchedule, or rewrite rows with Db.Execute, to set up states such as a running schedule or a
 * fixed stop time. RefreshUntil waits for runs that finish in the background.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>Each task of the module through its screens on the started site, checked on the page and in the database.</summary>
	public class ScreenTests : IClassFixture<SiteFixture>
	{
		/// <summary>
		/// One site serves the whole class, shared by every test through xUnit's class fixture.
		/// </summary>
		private readonly SiteFixture m_Site;
		private static string Today { get { return DateTime.Today.ToString("yyyy-MM-dd"); } }

		public ScreenTests(SiteFixture p_Site)
		{
			m_Site = p_Site;
			TestDb.Reset();
		}

		private Browser Open(string p_Applet, params string[] p_Args)
		{
			// Appends each argument in order as its own escaped arg parameter; for example,
			// Open("PenaltyRoutePopupApplet", "R1", "") ends in &arg=R1&arg=.
			return new Browser(m_Site).Open("applet.axd?name=Welririx.Billing." + p_Applet + string.Concat(p_Args.Select(a => "&arg=" + Uri.EscapeDataString(a))));
		}

		private static int Count(string p_Sql, params object[] p_Args) { return Converter.CastToInt(TestDb.Scalar(p_Sql, p_Args)); }

		private static Browser RefreshUntil(Browser p_Browser, string p_Text)
		{
			// Polls up to 60 times with 250 ms pauses, about 15 seconds, pressing Refresh each
			// time; the text is checked before the first click, and the final assertion fails the
			// test if the text never appears.
			for (int i = 0; i < 60 && !p_Browser.Text.Contains(p_Text); i++)
			{
				Thread.Sleep(250);
				p_Browser.Click("btnRefresh");
			}
			Assert.Contains(p_Text, p_Browser.Text);
			return p_Browser;
		}

		/// <summary>
		/// Posts a run against a single bill through the component, without screens, as setup for
		/// the waive tests.
		/// </summary>
		private static Penalty Charge(PenaltyRunType p_Type, long p_Bill)
		{
			Penalty run = new Penalty { RunType = p_Type, RunDate = DateTime.Today };
			run.Bill.BillKey = p_Bill;
			Assert.True(run.ProcessPenalty().IsSuccess);
			return run;
		}

		[Fact]
		public void CreateRunSchedulesRunsAndSummarisesIt()
		{
			// Generating with WATER and cycle C1 schedules the run; afterwards the bill type box
			// is absent or disabled, because Value returns null only when no posted field has that
			// name.
			Browser b = Open("CreatePenaltyRunApplet").Click("btnGenerate", "ebBillType", "WATER", "ebCycle", "C1", "ebDescription", "December water");
			Assert.Contains("The penalty run is scheduled for", b.Text);
			Assert.Null(b.Value("ebBillType"));
			RefreshUntil(b, "has ended");
			Assert.Matches("Total time: \\d+ Hours and \\d+ Minutes", b.Text);
			Assert.Equal(2, Count("SELECT NumberOfAccounts FROM Penalty WHERE RunType = 'P' AND TotalAmount = 15"));
			// group_concat over an ordered subquery lists the charged accounts in key order, so
			// the expected string does not depend on insert order.
			Assert.Equal("1001,1002", TestDb.Scalar("SELECT group_concat(AccountKey) FROM (SELECT AccountKey FROM PenaltyLineItems ORDER BY AccountKey)"));
		}

		[Fact]
		public void CreateRunRefusesEmptyOrUnknownBillType()
		{
			// A missing bill type fails validation and an unknown one fails lookup; neither
			// attempt may add a run, so the Penalty table still holds a single row.
			Browser b = Open("CreatePenaltyRunApplet").Click("btnGenerate", "ebCycle", "C1");
			Assert.Contains("Bill Type: A value is required.", b.Text);
			b.Click("btnGenerate", "ebBillType", "NOPE");
			Assert.Contains("Unknown bill type NOPE.", b.Text);
			Assert.Equal(1, Count("SELECT COUNT(*) FROM Penalty"));
		}

		[Fact]
		public void CreateRunScheduledLaterShowsScheduledAndCannotBeCancelled()
		{
			// Choosing processing method 1 brings up the start date box; a start one day ahead
			// leaves the schedule Scheduled, and Cancel then refuses to halt a run that is not
			// running.
			Browser b = Open("CreatePenaltyRunApplet").Click("rbProcessingMethod", "rbProcessingMethod", "1");
			Assert.NotNull(b.Value("ebPenaltyStartDateTime"));
			b.Click("btnGenerate", "ebBillType", "SEWER", "ebPenaltyStartDateTime", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));
			b.Click("btnRefresh");
			Assert.Contains("...Scheduled.", b.Text);
			Assert.Equal("Scheduled", TestDb.Scalar("SELECT TaskStatus FROM BatchSchedule WHERE ScheduleKey > 1"));
			b.Click("btnCancel");
			Assert.Contains("The penalty run is not running, so it cannot be halted.", b.Text);
		}

		[Fact]
		public void TaskConditionSerializesAndOpensAgainFilled()
		{
			// OK serialises the conditions into XML shown after "Task condition saved:"; the regex
			// captures it up to the closing paragraph tag and decodes it. WATER appears as
			// BillType 2, and the commit interval, never entered, as 100.
			Browser b = Open("CreatePenaltyRunTaskManagerApplet").Click("btnOK", "ebBillType", "WATER", "ebCycle", "C1", "ebGroup", "RES", "ebSubgroup", "STD");
			string xml = System.Net.WebUtility.HtmlDecode(Regex.Match(b.Html, "Task condition saved: (.*?)</p>", RegexOptions.Singleline).Groups[1].Value);
			foreach (string part in new[] { "<BillType>2</BillType>", "<BillingCycle>C1</BillingCycle>", "<Group>RES</Group>", "<SubGroup>STD</SubGroup>", "<CommitInterval>100</CommitInterval>" })
				Assert.Contains(part, xml);
			// Opening the applet with that XML as config must refill the four boxes with the
			// values that were typed.
			b = new Browser(m_Site).Open("applet.axd?name=Welririx.Billing.CreatePenaltyRunTaskManagerApplet&config=" + Uri.EscapeDataString(xml));
			Assert.Equal(new[] { "WATER", "C1", "RES", "STD" }, new[] { "ebBillType", "ebCycle", "ebGroup", "ebSubgroup" }.Select(b.Value));
		}

		[Fact]
		public void TaskConditionStopsAtUnknownSubgroupAndKeepsBlanksAsAny()
		{
			// An unknown subgroup stops with error code 500 before anything is saved. Blanked bill
			// type and subgroup then save as BillType 1 and the **** wildcard, and reopening shows
			// blank boxes, not the wildcard.
			Browser b = Open("CreatePenaltyRunTaskManagerApplet").Click("btnOK", "ebBillType", "WATER", "ebSubgroup", "ZZZ");
			Assert.Contains("Invalid subgroup. (code 500)", b.Text);
			Assert.DoesNotContain("Task condition saved", b.Text);
			b.Click("btnOK", "ebBillType", "", "ebSubgroup", "");
			string xml = System.Net.WebUtility.HtmlDecode(Regex.Match(b.Html, "Task condition saved: (.*?)</p>", RegexOptions.Singleline).Groups[1].Value);
			Assert.Contains("<BillType>1</BillType>", xml);
			Assert.Contains("<SubGroup>****</SubGroup>", xml);
			b = new Browser(m_Site).Open("applet.axd?name=Welririx.Billing.CreatePenaltyRunTaskManagerApplet&config=" + Uri.EscapeDataString(xml));
			Assert.Equal("", b.Value("ebSubgroup"));
			Assert.Equal("", b.Value("ebCycle"));
		}

		[Fact]
		public void LookupListsRunTypesAndSearchesByDescription()
		{
			// Only the two descriptions starting with Winter match, because SearchApplet turns a
			// text criterion into LIKE with a trailing %.
			foreach (string description in new[] { "Winter water", "Winter sewer", "Spring" })
				new Penalty { Description = description }.Add();
			Browser b = Open("PenaltyLookupApplet");
			// The run type list offers the blank-valued PenaltyCalculation and P for Productive
			// but not PenaltyEstimation, and opened without a caller the page has no Select
			// button.
			Assert.Contains("<option value=\" \">PenaltyCalculation</option>", b.Html);
			Assert.Contains("<option value=\"P\">Productive</option>", b.Html);
			Assert.DoesNotContain("PenaltyEstimation", b.Html);
			Assert.DoesNotContain("SearchSelectButton", b.Html);
			b.Click("SearchSearchButton", "ebDescription", "Winter");
			Assert.Contains("Winter water", b.Text);
			Assert.Contains("Winter sewer", b.Text);
			Assert.DoesNotContain("Spring", b.Text);
			b.Click("SearchSearchButton", "ebDescription", "Summer");
			Assert.Contains("No records found.", b.Text);
		}

		[Fact]
		public void LookupOpensFoundRunInInfoviewerAndSearchesAgainOnClose()
		{
			Penalty found = new Penalty { Description = "Winter water" };
			found.Add();
			// Row 0 of the results grid is selected through its $sel field and opened, and the
			// info viewer titles the run with its key.
			Browser b = Open("PenaltyLookupApplet").Click("SearchSearchButton", "ebDescription", "Winter").Click("SearchOpenButton", "gdPenaltyRunResults$sel", "0");
			Assert.Contains("Penalty Run Infoviewer Penalty Run " + found.PenaltyKey + " Description:", b.Text);
			// A run added while the viewer is open must appear after HostCloseButton, showing that
			// the lookup searched again when the viewer returned.
			new Penalty { Description = "Winter sewer" }.Add();
			b.Click("HostCloseButton");
			Assert.Contains("Winter water", b.Text);
			Assert.Contains("Winter sewer", b.Text);
		}

		[Fact]
		public void RunPopupWithKeyShowsThatRunAndSelectFillsTheLookup()
		{
			Penalty first = new Penalty { Description = "First" }, second = new Penalty { Description = "Second" };
			first.Add();
			second.Add();
			// Posting a key into ebPenaltyRun opens the run popup filtered to that run; Select
			// then writes the key back into the lookup's box.
			Browser b = Open("PenaltyLookupApplet").Click("ebPenaltyRun", "ebPenaltyRun", second.PenaltyKey.ToString());
			Assert.Contains("Second", b.Text);
			Assert.DoesNotContain("First", b.Text);
			b.Click("SearchSelectButton", "gdPenaltyRun$sel", "0");
			Assert.Equal(second.PenaltyKey.ToString(), b.Value("ebPenaltyRun"));
			Assert.Contains("PenaltyCalculation", b.Text);
		}

		[Fact]
		public void RoutePopupListsRoutesMatchingPartialId()
		{
			// The first argument is a partial route ID: R1 must list R100 and R110 but not R200.
			Browser b = Open("PenaltyRoutePopupApplet", "R1", "");
			Assert.Contains("R100", b.Text);
			Assert.Contains("R110", b.Text);
			Assert.DoesNotContain("R200", b.Text);
		}

		[Fact]
		public void OneOffRunShowsPenaltyAmountAndPostsCharge()
		{
			// The arguments are the selection (bill:501), the run type letter O and the run date;
			// the charged amount is read from the ebSuccess input's value attribute, not from the
			// page text.
			Browser b = Open("PenaltyRunOneOffApplet", "bill:501", "O", Today);
			Assert.Contains("Penalty Amount:", b.Text);
			Assert.Equal("10.00", System.Net.WebUtility.HtmlDecode(Regex.Match(b.Html, "name=\"ebSuccess\" value=\"([^\"]*)\"").Groups[1].Value));
			Assert.Equal(10, Count("SELECT Amount FROM PenaltyLineItems WHERE BillKey = 501"));
		}

		[Fact]
		public void OneOffWaiveWithoutEarlierRunFailsAndPostsNothing()
		{
			// With W on bill 505 there is no earlier run to waive, so the page reports it and no
			// run is added.
			Browser b = Open("PenaltyRunOneOffApplet", "bill:505", "W", Today);
			Assert.Contains("No previous penalty run found for selection.", b.Text);
			Assert.Equal(1, Count("SELECT COUNT(*) FROM Penalty"));
		}

		[Fact]
		public void WaiveScreenCreditsBillThroughAdjustment()
		{
			// The one-off charge on bill 501 gives the waive something to take back; the default
			// adjustment type WAIVE must post a -10 adjustment tied to the W run.
			Charge(PenaltyRunType.OneOff, 501);
			Browser b = Open("PenaltyRunWaivePenaltyApplet", "bill:501", "W", Today);
			Assert.Equal("WAIVE", b.Value("ebAdjustmentType"));
			b.Click("btnWaivePenalty");
			Assert.Contains("Waive Penalty Successful.", b.Text);
			Assert.Equal(-10, Count("SELECT a.Amount FROM Adjustment a JOIN Penalty p ON p.PenaltyKey = a.PenaltyKey WHERE p.RunType = 'W' AND a.BillKey = 501"));
		}

		[Fact]
		public void WaiveScreenCodeNeedingApprovalGoesThroughApproval()
		{
			Charge(PenaltyRunType.OneOff, 502);
			// WAIVEAPP needs approval, so no Adjustment row exists until Approve; after it, the -5
			// adjustment for bill 502 is Approved.
			Browser b = Open("PenaltyRunWaivePenaltyApplet", "bill:502", "W", Today).Click("btnWaivePenalty", "ebAdjustmentType", "WAIVEAPP");
			Assert.Contains("Adjustment waiting for approval", b.Text);
			Assert.Equal(0, Count("SELECT COUNT(*) FROM Adjustment"));
			b.Click("btnApprove");
			Assert.Equal("Approved", TestDb.Scalar("SELECT a.Status FROM Adjustment a JOIN Penalty p ON p.PenaltyKey = a.PenaltyKey WHERE p.RunType = 'W' AND a.Amount = -5"));
		}

		[Fact]
		public void WaiveScreenTakesBackEachOfSeveralLineItemsAndASingleOne()
		{
			// A productive run over bill type 2 gives two line items. Their keys, in order, are
			// passed as lineitems:a,b, and each must get a negative line pointing back to it
			// through ReversedLineItemKey.
			Penalty run = new Penalty { RunType = PenaltyRunType.Productive, RunDate = DateTime.Today };
			run.BillType.BillTypeKey = 2;
			run.ProcessPenalty();
			long[] lines = Db.Query("SELECT LineItemKey FROM PenaltyLineItems ORDER BY LineItemKey").Rows.Cast<System.Data.DataRow>().Select(r => Converter.CastToLong(r[0])).ToArray();
			Open("PenaltyRunWaivePenaltyApplet", "lineitems:" + lines[0] + "," + lines[1], "W", Today).Click("btnWaivePenalty");
			Assert.Equal(2, Count("SELECT COUNT(*) FROM PenaltyLineItems WHERE Amount < 0 AND ReversedLineItemKey IN (@p0, @p1)", lines[0], lines[1]));
			// A single line item from a one-off on bill 504 is waived the same way and must give a
			// -2 adjustment.
			Charge(PenaltyRunType.OneOff, 504);
			long sewer = Converter.CastToLong(TestDb.Scalar("SELECT LineItemKey FROM PenaltyLineItems WHERE BillKey = 504"));
			Assert.Contains("Waive Penalty Successful.", Open("PenaltyRunWaivePenaltyApplet", "lineitems:" + sewer, "W", Today).Click("btnWaivePenalty", "ebAdjustmentType", "WAIVE").Text);
			Assert.Equal(-2, Count("SELECT Amount FROM Adjustment WHERE BillKey = 504"));
		}

		[Fact]
		public void InfoviewerShowsRunAndItsBillsAndReversesIt()
		{
			Browser b = RefreshUntil(Open("CreatePenaltyRunApplet").Click("btnGenerate", "ebBillType", "WATER"), "has ended");
			// The stop time is forced to 34 seconds after the start so the total run time text is
			// exact.
			Db.Execute("UPDATE Penalty SET StopDateTime = datetime(StartDateTime, '+34 seconds') WHERE RunType = 'P'");
			Assert.Contains("Total run time: 0 hours 0 minutes 34 seconds", b.Click("btnInfoviewer").Text);
			Assert.Contains("2 accounts charged", b.Text);
			Assert.Contains("Penalty charges: $15.00", b.Text);
			Assert.Contains("Completed on", b.Text);
			Assert.Contains("501 1001 WATER", b.Click("tabBills").Text);
			b.Click("tabStatus").Click("chkReverseRun", "chkReverseRun", "on").Click("btnGenerate");
			Assert.Contains("The reverse run was generated.", b.Text);
			// While the reversal runs, Refresh shows its counters, not the viewed run's.
			string reversal = "ScheduleKey = (SELECT ScheduleKey FROM Penalty WHERE RunType = 'R')";
			// Waits up to about 15 seconds for the reversal's schedule to stop, then marks it
			// Running with counters of 1 of 4, so the refreshed page must show the reversal's
			// figures.
			for (int i = 0; i < 60 && Count("SELECT COUNT(*) FROM BatchSchedule WHERE TaskStatus = 'Stopped' AND " + reversal) == 0; i++) Thread.Sleep(250);
			Db.Execute("UPDATE BatchSchedule SET TaskStatus = 'Running' WHERE " + reversal);
			Db.Execute("UPDATE Penalty SET NumberOfAccounts = 1, TotalNumberOfAccounts = 4 WHERE RunType = 'R'");
			Assert.Contains("Accounts processed: 1 out of 4 accounts", b.Click("btnRefresh").Text);
			// Back at Stopped, the page reaches Completed. The Reversed tab lists bill 501 at -10,
			// and the reverse run totals -15, the negative of the original 15.
			Db.Execute("UPDATE BatchSchedule SET TaskStatus = 'Stopped' WHERE " + reversal);
			RefreshUntil(b, "Completed on");
			Assert.Matches(" 501 1001 \\d+ -10 ", b.Click("tabReversed").Text);
			Assert.Equal(-15, Count("SELECT TotalAmount FROM Penalty WHERE RunType = 'R'"));
		}

		[Fact]
		public void InfoviewerProgressScalesTotalTimeShowsInitializingAndRedrawsCommentsTab()
		{
			BatchSchedule schedule = new BatchSchedule { TaskStatus = BatchTaskStatus.Running };
			schedule.Save();
			// The run started 90.5 minutes ago with 2 of 5 accounts done, so elapsed shows 1 Hours
			// and 30 Minutes. Scaling to 5 accounts gives about 226.25 minutes in all, leaving
			// 135.75, shown as 2 Hours and 15 Minutes.
			Penalty run = new Penalty { Description = "Long run", StartDateTime = DateTime.Now.AddMinutes(-90.5), TotalNumberOfAccounts = 5, NumberOfAccounts = 2 };
			run.Add();
			Db.Execute("UPDATE Penalty SET ScheduleKey = @p0 WHERE PenaltyKey = @p1", schedule.ScheduleKey, run.PenaltyKey);
			new Penalty { Description = "Next run" }.Add();
			Browser b = Open("PenaltyInfoviewerApplet", run.PenaltyKey.ToString()).Click("btnRefresh");
			Assert.Contains("Time elapsed: 1 Hours and 30 Minutes", b.Text);
			Assert.Contains("Time left: 2 Hours and 15 Minutes", b.Text);
			// An Initializing status must replace the progress figures with the page's
			// initializing text.
			BatchSchedule.SetStatus(schedule.ScheduleKey, BatchTaskStatus.Initializing, BatchTaskLastInvocationStatus.Missed);
			Assert.Contains("Intializing...", b.Click("btnRefresh").Text);
			// Next moves to the following run and redraws the Comments tab; opened with a third
			// argument of false, Next instead reports an invalid run key.
			b.Click("tabComments").Click("btnNext");
			Assert.Contains("Next run", b.Html);
			Assert.Contains("[Comments] No comments have been entered", b.Text);
			Assert.Contains("Not a valid PenaltyRunKey in InfoNextButtonClicked().", Open("PenaltyInfoviewerApplet", run.PenaltyKey.ToString(), "false").Click("btnNext").Text);
		}
	}
}
