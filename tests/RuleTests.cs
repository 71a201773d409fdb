/*
 * Exercise the penalty component directly against the database, without the site. Each test builds
 * Penalty objects, sets a run type, a date and a bill, bill type or subgroup selector, then calls
 * ProcessPenalty or a related method. It then checks the run's counters and the rows written to
 * PenaltyLineItems, Adjustment and Penalty. The constructor resets the shared database file so
 * every test starts from the same seed data, and the applets' non-public elapsed-time methods are
 * reached through reflection.
 */
using System;
using System.Reflection;
using Welririx.BillingCommon;
using Welririx.Core;
using Xunit;

namespace Welririx.Billing.Tests
{
	/// <summary>The penalty rules, on the component itself over a fresh database.</summary>
	public class RuleTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this reset runs before every test; the file
		/// is shared, which is why the assembly turns off parallel tests.
		/// </summary>
		public RuleTests() { TestDb.Reset(); }

		/// <summary>
		/// Builds and processes a run for a whole bill type, optionally narrowed by account
		/// subgroup code; a failed ProcessPenalty stops the test here, so later counts never
		/// describe a half-finished run.
		/// </summary>
		private static Penalty Run(PenaltyRunType p_Type, int p_BillType = 1, string p_SubGroup = "")
		{
			Penalty run = new Penalty { RunType = p_Type, RunDate = DateTime.Today };
			run.BillType.BillTypeKey = p_BillType;
			run.AccountSubgroup.Code = p_SubGroup;
			Assert.True(run.ProcessPenalty().IsSuccess);
			return run;
		}

		/// <summary>
		/// Converts the scalar result to decimal so COUNT(*) and SUM results compare directly with
		/// the expected numbers.
		/// </summary>
		private static decimal Sum(string p_Sql, params object[] p_Args) { return Converter.CastToDecimal(TestDb.Scalar(p_Sql, p_Args)); }

		[Fact]
		public void ChargesOverdueUnpaidBillsOnceAndRaisesExceptionWithoutRate()
		{
			// Bill type 2 is expected to have three accounts in scope, two of them charged for 15
			// in total, and no line item on bill 503.
			Penalty water = Run(PenaltyRunType.Productive, 2);
			Assert.Equal(3, water.TotalNumberOfAccounts);
			Assert.Equal(2, water.NumberOfAccounts);
			Assert.Equal(15m, water.TotalAmount);
			Assert.Equal(0, Sum("SELECT COUNT(*) FROM PenaltyLineItems WHERE BillKey = 503"));
			// A repeat run over the same bill type must charge no account and no amount, so an
			// already penalised bill is not charged twice.
			Penalty again = Run(PenaltyRunType.Productive, 2);
			Assert.Equal(0, again.NumberOfAccounts);
			Assert.Equal(0m, again.TotalAmount);
			// Bill type 4 must yield one user exception, readable through LoadUserExceptions, and
			// post nothing to bill 505.
			Penalty misc = Run(PenaltyRunType.Productive, 4);
			Assert.Equal(1, misc.NumberOfExceptions);
			Assert.Equal(1, misc.LoadUserExceptions().Rows.Count);
			Assert.Equal(0, Sum("SELECT COUNT(*) FROM PenaltyLineItems WHERE BillKey = 505"));
		}

		[Fact]
		public void FiltersNarrowTheAccounts()
		{
			Penalty senior = Run(PenaltyRunType.Productive, 1, "SEN");
			Assert.Equal(1, senior.TotalNumberOfAccounts);
			Assert.Equal(5m, senior.TotalAmount);
			Assert.Equal(1002, Converter.CastToInt(TestDb.Scalar("SELECT AccountKey FROM PenaltyLineItems")));
		}

		[Fact]
		public void ProjectedPostsNothingAndWaiveTakesBackTheOneOffCharge()
		{
			// A manual projected run on bill 501 computes 10 but writes no line items and no
			// further Penalty row; the sum of both counts must be zero.
			Penalty projected = new Penalty { RunType = PenaltyRunType.ManualProjected, RunDate = DateTime.Today };
			projected.Bill.BillKey = 501;
			projected.ProcessPenalty();
			Assert.Equal(10m, projected.TotalAmount);
			Assert.Equal(1, projected.PenaltyKey);
			Assert.Equal(0, Sum("SELECT COUNT(*) FROM PenaltyLineItems") + Sum("SELECT COUNT(*) FROM Penalty WHERE PenaltyKey > 1"));
			Penalty oneOff = new Penalty { RunType = PenaltyRunType.OneOff, RunDate = DateTime.Today };
			oneOff.Bill.BillKey = 501;
			oneOff.ProcessPenalty();
			Penalty waive = new Penalty { RunType = PenaltyRunType.Waive, RunDate = DateTime.Today };
			waive.Bill.BillKey = 501;
			// GetLatestRunByType(3) must fill ReversalOfRun with the one-off run just posted, and
			// the waive then cancels it to a net of zero on the bill.
			waive.GetLatestRunByType(3);
			Assert.Equal(oneOff.PenaltyKey, waive.ReversalOfRun.PenaltyKey);
			Assert.True(waive.ProcessPenalty().IsSuccess);
			Assert.Equal(-10m, waive.TotalAmount);
			Assert.Equal(0m, Sum("SELECT SUM(Amount) FROM PenaltyLineItems WHERE BillKey = 501"));
		}

		[Fact]
		public void NothingToWaiveGivesCantWaiveAndWritesNothing()
		{
			// Bill 503 was never charged, so the waive finds nothing to take back and must leave
			// Adjustment and Penalty untouched.
			Penalty waive = new Penalty { RunType = PenaltyRunType.Waive };
			waive.Bill.BillKey = 503;
			waive.GetLatestRunByType(3);
			bool toSubmit;
			Result res = waive.ProcessWaivePenalty(new Adjustment(), false, out toSubmit);
			Assert.Equal(IsWaiveLineItems.CANTWAIVE, res.Code);
			Assert.False(res.IsSuccess);
			Assert.Equal(0, Sum("SELECT COUNT(*) FROM Adjustment") + Sum("SELECT COUNT(*) FROM Penalty WHERE PenaltyKey > 1"));
		}

		[Fact]
		public void ReverseIsOfferedOnlyForTheMostCurrentUnreversedRun()
		{
			// Of two runs over the same bill type only the later counts as current, and it stops
			// counting once a reverse run copied into ReversalOfRun has been processed.
			Penalty older = Run(PenaltyRunType.Productive, 2), newer = Run(PenaltyRunType.Productive, 2);
			bool current = true;
			older.CheckMostCurrentRun(ref current);
			Assert.False(current);
			newer.CheckMostCurrentRun(ref current);
			Assert.True(current);
			Penalty reverse = new Penalty { RunType = PenaltyRunType.Reverse };
			reverse.ReversalOfRun.CopyFrom(newer);
			reverse.ProcessPenalty();
			newer.CheckMostCurrentRun(ref current);
			Assert.False(current);
		}

		[Fact]
		public void HaltIsRefusedForARunThatIsNotRunning()
		{
			// A completed run is not running, so the halt is refused with the message key
			// HaltNotRunning and the flag cleared.
			Penalty run = Run(PenaltyRunType.Productive, 2);
			string message = "";
			bool halted = true;
			run.HaltThisRun(ref message, ref halted);
			Assert.False(halted);
			Assert.Equal("HaltNotRunning", message);
		}

		[Fact]
		public void ElapsedTimeRoundsTheTotalBeforeSplittingHoursAndMinutes()
		{
			// 59.2 minutes rounds to 60 before the split, giving 1 hour and 0 minutes; splitting
			// first would give 0 hours and 59 minutes.
			Penalty run = new Penalty { StartDateTime = new DateTime(2026, 1, 1, 8, 0, 0) };
			run.StopDateTime = run.StartDateTime.AddMinutes(59.2);
			object[] args = { run };
			// Each applet has its own CalculateElapsedTime; each is invoked by reflection and its
			// result read back from the applet's ElapsedTime state.
			foreach (Welririx.UI.Web.VisualApplet applet in new Welririx.UI.Web.VisualApplet[] { new CreatePenaltyRunApplet(), new PenaltyInfoviewerApplet() })
			{
				applet.GetType().GetMethod("CalculateElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(applet, args);
				object state = typeof(Welririx.UI.Web.VisualApplet).GetMethod("GetStateValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(applet, new object[] { "ElapsedTime" });
				Assert.Equal("1 Hours and 0 Minutes", state);
			}
		}
	}
}
