/*
 * Defines penalty runs and the ledger of penalty charges they keep in the PenaltyLineItems table.
 * A run is saved with its selection (bill type, cycle, route, group, subgroup, account, bill, line
 * item) and a batch schedule, and the batch server calls RunBatchTask, which loads the row and
 * processes it by its type. Charging adds penalty line items to overdue unpaid bills and records
 * each one in PenaltyLineItems. Reversing and waiving look up the charges still outstanding there
 * and add opposite line items that point back at them through ReversedLineItemKey. Counters are
 * written back to the Penalty row after each account, and a Stopping status on the schedule ends
 * the loops before the next account. Run, schedule, bill type and route keys of 1 or less mean
 * none, while account, bill and line item keys use 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Welririx.BillingCommon;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.MeterManagement.Water;

namespace Welririx.Billing
{
	/// <summary>
	/// Kinds of penalty run, stored by their letter: P penalty run, O one-off, R reversal, M projected,
	/// W waive.
	/// </summary>
	public enum PenaltyRunType
	{
		/// <summary>
		/// Each member's value is the char code of the letter stored in the RunType column: saving
		/// casts the value to char, and loading casts the first stored letter back.
		/// </summary>
		PenaltyCalculation = 'C',
		PenaltyEstimation = 'E',
		PenaltyReCalculation = 'A',
		Productive = 'P',
		Live = 'L',
		Reverse = 'R',
		Error = 'X',
		OneOff = 'O',
		Project = 'J',
		ManualProjected = 'M',
		Waive = 'W'
	}

	/// <summary>
	/// Result codes of the waive processing.
	/// </summary>
	public static class IsWaiveLineItems
	{
		/// <summary>
		/// Returned as the result code when there is nothing left to waive.
		/// </summary>
		public const long CANTWAIVE = 101;
	}

	/// <summary>
	/// The data of a penalty run.
	/// </summary>
	public interface IPenaltyBase
	{
		int PenaltyKey { get; set; }
		string Description { get; set; }
		PenaltyRunType RunType { get; set; }
		DateTime RunDate { get; set; }
		IBillType BillType { get; }
		ICycle BillingCycle { get; }
		IRoute Route { get; }
		IAccountGroup AccountGroup { get; }
		ISubGroup AccountSubgroup { get; }
		IAccount Account { get; }
		IBill Bill { get; }
		ILineItem LineItem { get; }
		Employee InitiatedBy { get; }
		DateTime InitiatedDateTime { get; set; }
		DateTime StartDateTime { get; set; }
		DateTime StopDateTime { get; set; }
		int CommitNumber { get; set; }
		int TotalNumberOfAccounts { get; set; }
		int NumberOfAccounts { get; set; }
		int NumberOfExceptions { get; set; }
		decimal TotalAmount { get; set; }
		double RunAverage { get; set; }
		BatchSchedule Schedule { get; }
	}

	/// <summary>
	/// The penalty run component: schedules, processes, reverses, waives and halts runs.
	/// </summary>
	public interface IPenalty : IPenaltyBase, IComponent
	{
		/// <summary>
		/// The run that a reverse undoes or a waive takes from; its key is 1 when there is none.
		/// </summary>
		IPenalty ReversalOfRun { get; }
		/// <summary>
		/// Reversal runs of this run, filled by LoadByKey with their keys only.
		/// </summary>
		PenaltyCollection Penaltys { get; }
		bool IsLoaded { get; }
		bool IsWaiveAll { get; set; }
		Result Clear();
		Result Add();
		Result GetBillingBatchManagerConfigInfo(string p_Node, ref Hashtable p_Values);
		Result SchedulePenalty(int p_CommitNumber);
		Result UpdatePenaltySchedule();
		Result ProcessPenalty();
		Result ProcessWaivePenalty(IAdjustment p_Adjustment, bool p_Approved, out bool p_ToSubmit);
		Result GetLatestRunByType(int p_Mode);
		Result HaltThisRun(ref string p_MessageKey, ref bool p_Halted);
		Result GetTotalTimeElapsed(ref DateTime p_Completion, ref double p_Minutes);
		Result CheckMostCurrentRun(ref bool p_IsMostCurrent);
		Result CheckIfResumeApplicable(ref bool p_IsApplicable);
		Result BeginTransaction(string p_Name);
		Result CommitTransaction(string p_Name);
		Result RollBackTransaction(string p_Name);
		DataTable LoadUserExceptions();
		DataTable LoadBatchManagerLog();
	}

	/// <summary>
	/// The reversal runs of a run.
	/// </summary>
	public class PenaltyCollection : IEnumerable
	{
		/// <summary>
		/// Held in insertion order; Add never fails and does not check for duplicates.
		/// </summary>
		private readonly List<IPenalty> m_Runs = new List<IPenalty>();
		public Result Add(IPenalty p_Run) { m_Runs.Add(p_Run); return Result.Success; }
		public void Clear() { m_Runs.Clear(); }
		public IEnumerator GetEnumerator() { return m_Runs.GetEnumerator(); }
	}

	/// <summary>
	/// A penalty run that serves both as the component that screens load and save and as the batch
	/// task invoked through RunBatchTask; one instance holds one run's row, its selection objects
	/// and, for waives, the charges to take back.
	/// </summary>
	public class Penalty : IPenalty, IBatchTask
	{
		#region Constants
		/// <summary>
		/// The task runner's settings file, looked for in the binaries directory.
		/// </summary>
		private const string m_CONFIGFileName = "WelririxTaskRunner.exe.config";
		/// <summary>
		/// Typed as a cycle, group or subgroup code to mean any; Charge's SQL tests for the same
		/// literal.
		/// </summary>
		private const string m_ANY = "****";
		#endregion

		/// <summary>
		/// A penalty charge that a waive takes back.
		/// </summary>
		private class WaiveLine
		{
			/// <summary>
			/// Amount is positive and is the part of the charge still outstanding; it is negated
			/// wherever it is written. PenaltyKey is the run that made the charge.
			/// </summary>
			public long LineItemKey; public long BillKey; public int AccountKey; public int PenaltyKey; public decimal Amount;
		}
		/// <summary>
		/// Filled by ProcessWaivePenalty and written by Add only when that Add inserts a new run.
		/// </summary>
		private List<WaiveLine> m_WaiveLines = new List<WaiveLine>();
		/// <summary>
		/// Backing field for ReversalOfRun; null until first read.
		/// </summary>
		private Penalty m_ReversalOfRun;

		#region Properties
		public int PenaltyKey { get; set; }
		public string Description { get; set; }
		public PenaltyRunType RunType { get; set; }
		public DateTime RunDate { get; set; }
		public IBillType BillType { get; private set; }
		public ICycle BillingCycle { get; private set; }
		public IRoute Route { get; private set; }
		public IAccountGroup AccountGroup { get; private set; }
		public ISubGroup AccountSubgroup { get; private set; }
		public IAccount Account { get; private set; }
		public IBill Bill { get; private set; }
		public ILineItem LineItem { get; private set; }
		public Employee InitiatedBy { get; private set; }
		public DateTime InitiatedDateTime { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime StopDateTime { get; set; }
		public int CommitNumber { get; set; }
		public int TotalNumberOfAccounts { get; set; }
		public int NumberOfAccounts { get; set; }
		public int NumberOfExceptions { get; set; }
		public decimal TotalAmount { get; set; }
		public double RunAverage { get; set; }
		public BatchSchedule Schedule { get; private set; }
		/// <summary>
		/// Created on first read, so callers can set ReversalOfRun.PenaltyKey without a null check;
		/// a fresh Penalty starts with key 1.
		/// </summary>
		public IPenalty ReversalOfRun { get { return m_ReversalOfRun ?? (m_ReversalOfRun = new Penalty()); } }
		public PenaltyCollection Penaltys { get; private set; }
		public bool IsLoaded { get; private set; }
		public bool IsWaiveAll { get; set; }
		#endregion

		/// <summary>
		/// Penaltys has to exist before Clear runs, because Clear empties it.
		/// </summary>
		public Penalty()
		{
			Penaltys = new PenaltyCollection();
			Clear();
		}

		public Result Clear()
		{
			// Key 1 means the run is not saved yet, so the next Add inserts.
			PenaltyKey = 1;
			Description = NullDefault.StringDefault;
			RunType = PenaltyRunType.Productive;
			RunDate = InitiatedDateTime = StartDateTime = StopDateTime = NullDefault.DateTimeDefault;
			BillType = new BillType();
			BillingCycle = new Cycle();
			Route = new Route();
			AccountGroup = new AccountGroup();
			AccountSubgroup = new SubGroup();
			Account = new Account();
			Bill = new Bill();
			LineItem = new LineItem();
			InitiatedBy = new Employee();
			CommitNumber = TotalNumberOfAccounts = NumberOfAccounts = NumberOfExceptions = 0;
			TotalAmount = 0;
			RunAverage = 0;
			Schedule = new BatchSchedule();
			// Dropped rather than cleared; ReversalOfRun makes a fresh one on its next read.
			m_ReversalOfRun = null;
			Penaltys.Clear();
			m_WaiveLines.Clear();
			IsLoaded = false;
			return Result.Success;
		}

		#region Load and save
		/// <summary>
		/// Loads the row whose key is PenaltyKey. The bill type code, route id and employee name
		/// come from left joins, so a missing reference leaves those values blank.
		/// </summary>
		public Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT p.*, bt.BillType AS BillTypeCode, r.RouteId, e.Name AS EmployeeName FROM Penalty p LEFT JOIN BillType bt ON bt.BillTypeKey = p.BillTypeKey"
				+ " LEFT JOIN Route r ON r.RouteKey = p.RouteKey LEFT JOIN Employee e ON e.EmployeeID = p.InitiatedBy WHERE p.PenaltyKey = @p0", PenaltyKey);
			// Nothing on this object changes when the key has no row, and IsLoaded keeps its old
			// value.
			if (t.Rows.Count == 0)
			{
				return Result.NoDataFound;
			}
			DataRow r = t.Rows[0];
			Description = Converter.CastToString(r["Description"]);
			// The first char of the stored letter, cast to the enum, reverses the (char)RunType
			// used when saving.
			RunType = (PenaltyRunType)Converter.CastToString(r["RunType"])[0];
			RunDate = Converter.CastToDateTime(r["RunDate"]);
			BillType.BillTypeKey = Converter.CastToInt(r["BillTypeKey"]);
			BillType.BillType = Converter.CastToString(r["BillTypeCode"]);
			BillingCycle.Code = Converter.CastToString(r["CycleCode"]);
			Route.RouteKey = Converter.CastToInt(r["RouteKey"]);
			Route.RouteId = Converter.CastToString(r["RouteId"]);
			AccountGroup.Code = Converter.CastToString(r["GroupCode"]);
			AccountSubgroup.Code = Converter.CastToString(r["SubGroupCode"]);
			Account.AccountKey = Converter.CastToInt(r["AccountKey"]);
			Bill.BillKey = Converter.CastToLong(r["BillKey"]);
			LineItem.LineItemKey = Converter.CastToLong(r["LineItemKey"]);
			// A NULL or 0 column becomes 1, the no-run key that ProcessPenalty and
			// ProcessWaivePenalty test for.
			ReversalOfRun.PenaltyKey = Math.Max(1, Converter.CastToInt(r["ReversalOfRunKey"]));
			CommitNumber = Converter.CastToInt(r["CommitNumber"]);
			InitiatedBy.EmployeeID = Converter.CastToString(r["InitiatedBy"]);
			InitiatedBy.Name = Converter.CastToString(r["EmployeeName"]);
			InitiatedDateTime = Converter.CastToDateTime(r["InitiatedDateTime"]);
			StartDateTime = Converter.CastToDateTime(r["StartDateTime"]);
			StopDateTime = Converter.CastToDateTime(r["StopDateTime"]);
			TotalNumberOfAccounts = Converter.CastToInt(r["TotalNumberOfAccounts"]);
			NumberOfAccounts = Converter.CastToInt(r["NumberOfAccounts"]);
			NumberOfExceptions = Converter.CastToInt(r["NumberOfExceptions"]);
			TotalAmount = Converter.CastToDecimal(r["TotalAmount"]);
			RunAverage = Convert.ToDouble(Converter.CastToDecimal(r["RunAverage"]));
			Schedule.Clear();
			// A schedule key of 1 or less means no schedule, and Schedule stays cleared.
			if (Converter.CastToInt(r["ScheduleKey"]) > 1)
			{
				Schedule.Load(Converter.CastToInt(r["ScheduleKey"]));
			}
			Penaltys.Clear();
			// Only the keys of the reversal runs are set; those Penalty objects are not loaded.
			foreach (DataRow reversal in Db.Query("SELECT PenaltyKey FROM Penalty WHERE ReversalOfRunKey = @p0 AND RunType = 'R'", PenaltyKey).Rows)
			{
				Penaltys.Add(new Penalty { PenaltyKey = Converter.CastToInt(reversal[0]) });
			}
			IsLoaded = true;
			return Result.Success;
		}

		/// <summary>
		/// Copies by key only and rereads everything else, so unsaved changes on the source are not
		/// carried over. p_Source must be a Penalty, or the cast throws.
		/// </summary>
		public Result CopyFrom(IComponent p_Source)
		{
			Penalty source = (Penalty)p_Source;
			PenaltyKey = source.PenaltyKey;
			return LoadByKey();
		}

		/// <summary>
		/// Adds the run (a new key), or updates it when it has one; a waive run also records the
		/// charges it takes back.
		/// </summary>
		public Result Add()
		{
			// The order of this array is the @p0 to @p22 numbering that both statements below use;
			// a column added to one statement needs its value at the same place here.
			object[] values = { Description, ((char)RunType).ToString(), RunDate, BillType.BillTypeKey, BillingCycle.Code, Route.RouteKey, AccountGroup.Code, AccountSubgroup.Code,
				Account.AccountKey, Bill.BillKey, LineItem.LineItemKey, ReversalOfRun.PenaltyKey, Schedule.ScheduleKey, CommitNumber, InitiatedBy.EmployeeID, InitiatedDateTime,
				StartDateTime, StopDateTime, TotalNumberOfAccounts, NumberOfAccounts, NumberOfExceptions, TotalAmount, RunAverage };
			// A key above 1 means the row exists, so it is updated, with PenaltyKey appended as
			// @p23.
			if (PenaltyKey > 1)
			{
				Db.Execute("UPDATE Penalty SET Description=@p0, RunType=@p1, RunDate=@p2, BillTypeKey=@p3, CycleCode=@p4, RouteKey=@p5, GroupCode=@p6, SubGroupCode=@p7, AccountKey=@p8, BillKey=@p9,"
					+ " LineItemKey=@p10, ReversalOfRunKey=@p11, ScheduleKey=@p12, CommitNumber=@p13, InitiatedBy=@p14, InitiatedDateTime=@p15, StartDateTime=@p16, StopDateTime=@p17,"
					+ " TotalNumberOfAccounts=@p18, NumberOfAccounts=@p19, NumberOfExceptions=@p20, TotalAmount=@p21, RunAverage=@p22 WHERE PenaltyKey=@p23", values.Concat(new object[] { PenaltyKey }).ToArray());
			}
			else
			{
				// The insert hands back the new key, and later saves of this object then update
				// that row.
				PenaltyKey = Db.Insert("INSERT INTO Penalty (Description, RunType, RunDate, BillTypeKey, CycleCode, RouteKey, GroupCode, SubGroupCode, AccountKey, BillKey, LineItemKey, ReversalOfRunKey,"
					+ " ScheduleKey, CommitNumber, InitiatedBy, InitiatedDateTime, StartDateTime, StopDateTime, TotalNumberOfAccounts, NumberOfAccounts, NumberOfExceptions, TotalAmount, RunAverage)"
					+ " VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22)", values);
				// Only a newly inserted run writes m_WaiveLines. Each line becomes a negative row
				// with line item key 0 whose ReversedLineItemKey points at the charge, and that
				// link is how Outstanding later sees the charge as taken back.
				foreach (WaiveLine line in m_WaiveLines)
				{
					Db.Execute("INSERT INTO PenaltyLineItems (PenaltyKey, LineItemKey, BillKey, AccountKey, Amount, LastPenaltyKey, ReversedLineItemKey) VALUES (@p0, 0, @p1, @p2, @p3, @p4, @p5)",
						PenaltyKey, line.BillKey, line.AccountKey, -line.Amount, line.PenaltyKey, line.LineItemKey);
				}
			}
			IsLoaded = true;
			return Result.Success;
		}
		#endregion

		#region Scheduling
		/// <summary>
		/// Reads the key/value pairs under the named node of the task runner's settings file.
		/// </summary>
		public Result GetBillingBatchManagerConfigInfo(string p_Node, ref Hashtable p_Values)
		{
			// A missing file or node gives an error result and leaves p_Values as it was.
			string path = Path.Combine(Db.BinDirectory, m_CONFIGFileName);
			if (!File.Exists(path))
			{
				return new Result(this, 1, ResultSeverity.Error, "Settings file " + m_CONFIGFileName + " not found.");
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			// The "//" path finds the first element of that name at any depth.
			XmlNode node = doc.SelectSingleNode("//" + p_Node);
			if (node == null)
			{
				return new Result(this, 1, ResultSeverity.Error, "Settings node " + p_Node + " not found.");
			}
			foreach (XmlElement add in node.SelectNodes("add"))
			{
				// Each add child sets one entry; a key already in p_Values, or one repeated in the
				// file, keeps the last value read.
				p_Values[add.GetAttribute("key")] = add.GetAttribute("value");
			}
			return Result.Success;
		}

		/// <summary>
		/// Turns the typed codes into keys and checks that they exist.
		/// </summary>
		private Result ResolveParameters()
		{
			Result res = Result.Success;
			// A typed bill type code is looked up among the active ones and its key is taken from
			// the first match; no match stops with an error.
			if (BillType.BillType.Trim() != NullDefault.StringDefault)
			{
				BillTypeCollection types = new BillTypeCollection();
				res += types.LoadBillTypes(BillType.BillType.Trim(), "ACTIVE");
				if (res.IsNoDataFound)
				{
					return new Result(this, 2, ResultSeverity.ApplicationError, "Unknown bill type " + BillType.BillType + ".");
				}
				BillType.BillTypeKey = ((IBillType)types[0]).BillTypeKey;
			}
			// A route is checked only when an id was typed.
			if (Route.RouteId.Trim() != NullDefault.StringDefault && Route.LoadByID().IsNoDataFound)
			{
				return new Result(this, 2, ResultSeverity.ApplicationError, "Unknown route " + Route.RouteId + ".");
			}
			// A blank code or "****" means any cycle, group or subgroup and is not looked up; the
			// first unknown code ends the check.
			foreach (ICodeEntity code in new ICodeEntity[] { BillingCycle, AccountGroup, AccountSubgroup })
			{
				if (code.Code.Trim() != NullDefault.StringDefault && code.Code != m_ANY && code.LoadByKey().IsNoDataFound)
				{
					return new Result(this, 2, ResultSeverity.ApplicationError, "Unknown " + code.GetType().Name + " " + code.Code + ".");
				}
			}
			return res;
		}

		/// <summary>
		/// Saves the run with its parameters and its schedule, for the batch server to run.
		/// </summary>
		public Result SchedulePenalty(int p_CommitNumber)
		{
			// Nothing is saved unless every typed code resolves.
			Result res = ResolveParameters();
			if (res.IsSuccess)
			{
				CommitNumber = p_CommitNumber;
				// Saved twice: the first Add gives a new run the key that the schedule needs as
				// its object key, and the second writes the row again with the schedule key as it
				// stands after Schedule.Save.
				res += Add();
				Schedule.ObjectKey = PenaltyKey;
				res += Schedule.Save();
				res += Add();
			}
			return res;
		}

		/// <summary>
		/// Saves the run's schedule, scheduled to run (again) at its starting date.
		/// </summary>
		public Result UpdatePenaltySchedule()
		{
			// Marks both the schedule and its task Scheduled before saving, then rewrites the run
			// row.
			Schedule.ObjectKey = PenaltyKey;
			Schedule.ScheduleStatus = BatchScheduleStatus.Scheduled;
			Schedule.TaskStatus = BatchTaskStatus.Scheduled;
			Result res = Schedule.Save();
			res += Add();
			return res;
		}

		/// <summary>
		/// Asks a running run to stop after the account in hand; a run that is not running cannot
		/// be halted, and the message key says so.
		/// </summary>
		public Result HaltThisRun(ref string p_MessageKey, ref bool p_Halted)
		{
			// Only a run whose schedule store reports Running can be halted. Setting Stopping
			// there is what IsHaltRequested polls for before each account in Charge and TakeBack.
			if (Schedule.ScheduleKey > 1 && BatchSchedule.GetStatus(Schedule.ScheduleKey) == BatchTaskStatus.Running)
			{
				BatchSchedule.SetStatus(Schedule.ScheduleKey, BatchTaskStatus.Stopping, null);
				Schedule.TaskStatus = BatchTaskStatus.Stopping;
				p_Halted = true;
			}
			else
			{
				p_MessageKey = "HaltNotRunning";
				p_Halted = false;
			}
			return Result.Success;
		}

		public Result GetTotalTimeElapsed(ref DateTime p_Completion, ref double p_Minutes)
		{
			// Now is the end while the run has no stop time. For example, a start at 10:00 and a
			// stop at 10:45 give 45 minutes; no start gives 0, and a stop before the start is
			// clamped to 0.
			DateTime end = StopDateTime != NullDefault.DateTimeDefault ? StopDateTime : DateTime.Now;
			p_Completion = StopDateTime;
			p_Minutes = StartDateTime == NullDefault.DateTimeDefault ? 0 : Math.Max(0, (end - StartDateTime).TotalMinutes);
			return Result.Success;
		}

		/// <summary>
		/// True when no later run of the same type has the same parameters and this run has not
		/// been reversed.
		/// </summary>
		public Result CheckMostCurrentRun(ref bool p_IsMostCurrent)
		{
			// Later runs are those with a higher key, the same letter and the same selection. NULL
			// columns are compared as 1 or an empty string, so runs with an empty selection match
			// each other.
			int later = Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Penalty WHERE PenaltyKey > @p0 AND RunType = @p1 AND IFNULL(BillTypeKey, 1) = @p2 AND IFNULL(CycleCode, '') = @p3"
				+ " AND IFNULL(RouteKey, 1) = @p4 AND IFNULL(GroupCode, '') = @p5 AND IFNULL(SubGroupCode, '') = @p6",
				PenaltyKey, ((char)RunType).ToString(), BillType.BillTypeKey, BillingCycle.Code, Route.RouteKey, AccountGroup.Code, AccountSubgroup.Code));
			// Any reversal run pointing back at this run also makes it not current.
			int reversals = Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Penalty WHERE ReversalOfRunKey = @p0 AND RunType = 'R'", PenaltyKey));
			p_IsMostCurrent = later == 0 && reversals == 0;
			return Result.Success;
		}

		/// <summary>
		/// A run halted before all its accounts were done could be resumed.
		/// </summary>
		public Result CheckIfResumeApplicable(ref bool p_IsApplicable)
		{
			// For example, with 200 accounts selected, 150 charged and 10 with exceptions, 160 is
			// below 200, so a halted run can be resumed.
			p_IsApplicable = Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Halted && NumberOfAccounts + NumberOfExceptions < TotalNumberOfAccounts;
			return Result.Success;
		}
		#endregion

		#region Transactions
		/// <summary>
		/// The name argument is not passed on; the three calls map straight onto one Db
		/// transaction.
		/// </summary>
		public Result BeginTransaction(string p_Name) { Db.BeginTransaction(); return Result.Success; }
		public Result CommitTransaction(string p_Name) { Db.EndTransaction(true); return Result.Success; }
		public Result RollBackTransaction(string p_Name) { Db.EndTransaction(false); return Result.Success; }
		#endregion

		#region Processing
		/// <summary>
		/// The batch server's entry: loads the scheduled run and processes it.
		/// </summary>
		public Result RunBatchTask(int p_ObjectKey, BatchSchedule p_Schedule)
		{
			// The schedule's object key is the run key, as SchedulePenalty sets it.
			PenaltyKey = p_ObjectKey;
			Result res = LoadByKey();
			// Processing happens only when the run row was found.
			if (res.IsSuccess && !res.IsNoDataFound)
			{
				try
				{
					res += ProcessPenalty();
				}
				catch (Exception ex)
				{
					// An exception during processing is written to the process log under the run
					// key and returned as an Exception result instead of reaching the batch
					// server.
					BillingCommon.ProcessLog.Write(PenaltyKey, UserExceptionProcessType.Billing, ex.Message);
					res += new Result(this, 3, ResultSeverity.Exception, ex.Message);
				}
			}
			return res;
		}

		/// <summary>
		/// Processes the run by its type: charges (run, one-off), computes without posting
		/// (projected), takes back a run's charges (reverse) or the latest charge of an item (waive).
		/// </summary>
		public Result ProcessPenalty()
		{
			// A projected (M) run only computes. It writes no row updates, line items,
			// PenaltyLineItems rows or user exceptions, and its totals live only on this object.
			bool post = RunType != PenaltyRunType.ManualProjected;
			// A waive needs the run it takes from; a key of 1 or less means GetLatestRunByType
			// found none.
			if (RunType == PenaltyRunType.Waive && ReversalOfRun.PenaltyKey <= 1)
			{
				return new Result(this, 4, ResultSeverity.ApplicationError, "No previous penalty run found to waive.");
			}
			// A run processed again keeps what its earlier invocation charged.
			if (StopDateTime == NullDefault.DateTimeDefault)
			{
				NumberOfAccounts = NumberOfExceptions = 0;
				TotalAmount = 0;
			}
			StartDateTime = DateTime.Now;
			// Clearing the stop time marks the run as in progress until this invocation ends, and
			// makes GetTotalTimeElapsed measure up to now.
			StopDateTime = NullDefault.DateTimeDefault;
			// Always recounted by Charge or TakeBack from the accounts they select this time.
			TotalNumberOfAccounts = 0;
			if (post)
			{
				// Written before the work, so the row shows the new start and cleared stop time
				// while accounts are processed.
				Add();
			}
			// Reverse and waive runs take back earlier charges; every other type charges, and
			// projected runs do so without posting.
			Result res = RunType == PenaltyRunType.Reverse || RunType == PenaltyRunType.Waive ? TakeBack() : Charge(post);
			StopDateTime = DateTime.Now;
			if (post)
			{
				res += Add();
			}
			return res;
		}

		/// <summary>
		/// Charges the overdue, unpaid, not yet charged bills of the selected accounts.
		/// </summary>
		private Result Charge(bool p_Post)
		{
			// Each selection parameter left at its none value (a key of 1 or less, 0 for account,
			// bill and line item, or a blank or "****" code) drops its filter. Balance sums the
			// unpaid part of the bill's line items of kind 'C', or of the single selected line
			// item. Charged sums the bill's PenaltyLineItems rows from every run.
			DataTable bills = Db.Query("SELECT b.BillKey, b.AccountKey, b.DueDate, IFNULL(bt.PenaltyRate, 0) AS PenaltyRate,"
				+ " (SELECT IFNULL(SUM(li.Amount - li.PaidAmount), 0) FROM LineItem li WHERE li.BillKey = b.BillKey AND li.Kind = 'C' AND (@p6 = 0 OR li.LineItemKey = @p6)) AS Balance,"
				+ " (SELECT IFNULL(SUM(pli.Amount), 0) FROM PenaltyLineItems pli WHERE pli.BillKey = b.BillKey) AS Charged"
				+ " FROM Bill b JOIN Account a ON a.AccountKey = b.AccountKey JOIN BillType bt ON bt.BillTypeKey = b.BillTypeKey"
				+ " WHERE (@p0 <= 1 OR b.BillTypeKey = @p0) AND (@p1 IN ('', '****') OR a.CycleCode = @p1) AND (@p2 <= 1 OR a.RouteKey = @p2)"
				+ " AND (@p3 IN ('', '****') OR a.GroupCode = @p3) AND (@p4 IN ('', '****') OR a.SubGroupCode = @p4)"
				+ " AND (@p5 = 0 OR a.AccountKey = @p5) AND (@p7 = 0 OR b.BillKey = @p7)"
				+ " AND (@p6 = 0 OR b.BillKey = (SELECT BillKey FROM LineItem WHERE LineItemKey = @p6)) ORDER BY b.AccountKey, b.BillKey",
				BillType.BillTypeKey, BillingCycle.Code, Route.RouteKey, AccountGroup.Code, AccountSubgroup.Code, Account.AccountKey, LineItem.LineItemKey, Bill.BillKey);
			// Rows come ordered by account and then bill; grouping gives one group per account, so
			// counting and halting work per account.
			List<IGrouping<int, DataRow>> accounts = bills.Rows.Cast<DataRow>().GroupBy(r => Converter.CastToInt(r["AccountKey"])).ToList();
			TotalNumberOfAccounts = accounts.Count;
			// The line item setup with code PENALTY, read once; its key goes on each penalty line
			// item.
			object penaltySetup = Db.Scalar("SELECT LineItemSetupKey FROM LineItemSetup WHERE Code = 'PENALTY'");
			foreach (IGrouping<int, DataRow> account in accounts)
			{
				// Checked before each account, so a halt lets the current account finish.
				if (IsHaltRequested())
				{
					break;
				}
				bool charged = false, exception = false;
				foreach (DataRow bill in account)
				{
					decimal balance = Converter.CastToDecimal(bill["Balance"]), rate = Converter.CastToDecimal(bill["PenaltyRate"]);
					// A bill is skipped when it is not yet overdue on RunDate (a due date equal to
					// RunDate counts as not overdue), has nothing unpaid, or already has a net
					// positive penalty. A charge cancelled by its reversal rows sums to 0, so the
					// bill can be charged again.
					if (Converter.CastToDateTime(bill["DueDate"]) >= RunDate || balance <= 0 || Converter.CastToDecimal(bill["Charged"]) > 0)
					{
						continue;
					}
					// A missing penalty rate is an exception, logged as a warning only when
					// posting; the account counts once in NumberOfExceptions however many such
					// bills it has.
					if (rate <= 0)
					{
						exception = true;
						if (p_Post)
						{
							Db.Execute("INSERT INTO UserException (ProcessKey, ProcessType, AccountKey, SeverityLevel, Message, AddedDateTime) VALUES (@p0, 'Billing', @p1, 'Warning', @p2, @p3)",
								PenaltyKey, account.Key, "Bill " + bill["BillKey"] + ": its bill type has no penalty rate.", DateTime.Now);
						}
						continue;
					}
					// For example, a balance of 100.50 at rate 0.05 is 5.025, which rounds away
					// from zero to 5.03.
					decimal amount = Math.Round(balance * rate, 2, MidpointRounding.AwayFromZero);
					charged = true;
					TotalAmount += amount;
					if (p_Post)
					{
						long billKey = Converter.CastToLong(bill["BillKey"]);
						// The new line item's key links the charge row, and LastPenaltyKey is the
						// run itself (@p0 is used twice).
						long line = Welririx.Billing.LineItem.Add(billKey, Converter.CastToInt(penaltySetup), "P", "Penalty", amount);
						Db.Execute("INSERT INTO PenaltyLineItems (PenaltyKey, LineItemKey, BillKey, AccountKey, Amount, LastPenaltyKey) VALUES (@p0, @p1, @p2, @p3, @p4, @p0)",
							PenaltyKey, line, billKey, account.Key, amount);
					}
				}
				// An account counts as charged if any of its bills was; an account with both a
				// charge and a missing rate counts in both totals.
				NumberOfAccounts += charged ? 1 : 0;
				NumberOfExceptions += exception ? 1 : 0;
				// Saves the row after each account, so progress is visible and a halted run keeps
				// its counts.
				UpdateProgress(p_Post);
			}
			return Result.Success;
		}

		/// <summary>
		/// Adds an opposite line item for each charge still standing: all of ReversalOfRun's
		/// (reverse), or those of the selected account, bill or line item (waive).
		/// </summary>
		private Result TakeBack()
		{
			// A reverse takes all of ReversalOfRun's outstanding charges; a waive keeps the
			// account, bill and line item selection.
			List<WaiveLine> lines = Outstanding(ReversalOfRun.PenaltyKey, RunType == PenaltyRunType.Reverse);
			object penaltySetup = Db.Scalar("SELECT LineItemSetupKey FROM LineItemSetup WHERE Code = 'PENALTY'");
			// Every account with an outstanding charge counts, since each such charge is taken
			// back.
			TotalNumberOfAccounts = lines.Select(l => l.AccountKey).Distinct().Count();
			foreach (IGrouping<int, WaiveLine> account in lines.GroupBy(l => l.AccountKey))
			{
				if (IsHaltRequested())
				{
					break;
				}
				foreach (WaiveLine charge in account)
				{
					// The amount taken back is the outstanding part, so a charge that was partly
					// reversed before only has its remainder taken back.
					long line = Welririx.Billing.LineItem.Add(charge.BillKey, Converter.CastToInt(penaltySetup), "P", RunType == PenaltyRunType.Reverse ? "Penalty reversal" : "Penalty waived", -charge.Amount);
					// ReversedLineItemKey ties this row to the charge it cancels; Outstanding
					// subtracts it, so a second reversal finds nothing left.
					Db.Execute("INSERT INTO PenaltyLineItems (PenaltyKey, LineItemKey, BillKey, AccountKey, Amount, LastPenaltyKey, ReversedLineItemKey) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
						PenaltyKey, line, charge.BillKey, charge.AccountKey, -charge.Amount, charge.PenaltyKey, charge.LineItemKey);
					// TotalAmount of a reverse or waive run ends negative.
					TotalAmount -= charge.Amount;
				}
				// Unlike Charge, every account processed counts, and progress is always saved.
				NumberOfAccounts++;
				UpdateProgress(true);
			}
			return Result.Success;
		}

		/// <summary>
		/// The charges not yet taken back: of one run (or of every run), all of them or those of
		/// the selected account, bill or line item.
		/// </summary>
		private List<WaiveLine> Outstanding(int p_RunKey, bool p_WholeRun)
		{
			// Only positive charge rows are candidates, and their outstanding part adds the
			// negative rows from runs with keys above 1 that point back at them. A run key of 1 or
			// less searches every run, and p_WholeRun ignores the account, bill and line item
			// selection.
			DataTable t = Db.Query("SELECT pli.LineItemKey, pli.BillKey, pli.AccountKey, pli.PenaltyKey,"
				+ " pli.Amount + IFNULL((SELECT SUM(x.Amount) FROM PenaltyLineItems x WHERE x.ReversedLineItemKey = pli.LineItemKey AND x.PenaltyKey > 1), 0) AS Outstanding"
				+ " FROM PenaltyLineItems pli WHERE pli.Amount > 0 AND (@p0 <= 1 OR pli.PenaltyKey = @p0)"
				+ " AND (@p1 = 1 OR ((@p2 = 0 OR pli.AccountKey = @p2) AND (@p3 = 0 OR pli.BillKey = @p3) AND (@p4 = 0 OR pli.LineItemKey = @p4)))",
				p_RunKey, p_WholeRun ? 1 : 0, Account.AccountKey, Bill.BillKey, LineItem.LineItemKey);
			// For example, a 10.00 charge with a -4.00 waive row comes back with Amount 6.00, and
			// a fully reversed charge is dropped.
			return t.Rows.Cast<DataRow>().Where(r => Converter.CastToDecimal(r["Outstanding"]) > 0).Select(r => new WaiveLine
			{
				LineItemKey = Converter.CastToLong(r["LineItemKey"]),
				BillKey = Converter.CastToLong(r["BillKey"]),
				AccountKey = Converter.CastToInt(r["AccountKey"]),
				PenaltyKey = Converter.CastToInt(r["PenaltyKey"]),
				Amount = Converter.CastToDecimal(r["Outstanding"])
			}).ToList();
		}

		private bool IsHaltRequested()
		{
			// Never true for a run without a schedule, so such a run always goes to the end.
			return Schedule.ScheduleKey > 1 && BatchSchedule.GetStatus(Schedule.ScheduleKey) == BatchTaskStatus.Stopping;
		}

		private void UpdateProgress(bool p_Post)
		{
			double minutes = (DateTime.Now - StartDateTime).TotalMinutes;
			// Accounts per minute, with the time floored at one second: 30 accounts after 30
			// seconds give 60, and 2 accounts after half a second give 2 / (1/60) = 120.
			RunAverage = Math.Round(NumberOfAccounts / Math.Max(minutes, 1d / 60), 2);
			if (p_Post)
			{
				// Projected runs keep their progress only in memory.
				Add();
			}
		}

		/// <summary>
		/// Waive through an adjustment: the charges to take back are the ones recorded for this
		/// waive (several line items), or the latest run's for the bill or line item (all runs' when
		/// IsWaiveAll). Nothing to take back gives CANTWAIVE. A code that needs approval asks for
		/// submission; otherwise the waive run and the crediting adjustment are posted.
		/// </summary>
		public Result ProcessWaivePenalty(IAdjustment p_Adjustment, bool p_Approved, out bool p_ToSubmit)
		{
			p_ToSubmit = false;
			// Rows already stored under this run's key name the line items chosen for the waive;
			// they are read as pending, not as charges.
			DataTable pending = Db.Query("SELECT LineItemKey FROM PenaltyLineItems WHERE PenaltyKey = @p0", PenaltyKey);
			// Each pending line item is set on LineItem in turn and looked up across all runs,
			// which leaves LineItem at the last key. With none pending, the latest run (or every
			// run when IsWaiveAll) is searched within the selection.
			m_WaiveLines = pending.Rows.Count > 0
				? pending.Rows.Cast<DataRow>().SelectMany(r => { LineItem.LineItemKey = Converter.CastToLong(r[0]); return Outstanding(1, false); }).ToList()
				: Outstanding(IsWaiveAll ? 1 : ReversalOfRun.PenaltyKey, false);
			// Without waive-all and without a latest run, the search above covered every run, so
			// its result is discarded and the waive ends as CANTWAIVE.
			if (pending.Rows.Count == 0 && !IsWaiveAll && ReversalOfRun.PenaltyKey <= 1)
			{
				m_WaiveLines.Clear();
			}
			decimal amount = m_WaiveLines.Sum(l => l.Amount);
			// Nothing outstanding, or a net total of 0, cannot be waived.
			if (amount <= 0)
			{
				return new Result(this, IsWaiveLineItems.CANTWAIVE, ResultSeverity.ApplicationError, "There is no penalty to waive.");
			}
			// The pending rows are removed; the waive's own rows are written by Add from
			// m_WaiveLines.
			Db.Execute("DELETE FROM PenaltyLineItems WHERE PenaltyKey = @p0", PenaltyKey);
			p_Adjustment.Amount = -amount;
			// The adjustment takes the bill and account of the first line. For example, lines of
			// 3.00 and 2.50 give an adjustment of -5.50 and a TotalAmount of -5.50.
			p_Adjustment.Bill.BillKey = m_WaiveLines[0].BillKey;
			p_Adjustment.Account.AccountKey = m_WaiveLines[0].AccountKey;
			StartDateTime = StopDateTime = DateTime.Now;
			TotalAmount = -amount;
			NumberOfAccounts = TotalNumberOfAccounts = m_WaiveLines.Select(l => l.AccountKey).Distinct().Count();
			// Key 1 makes Add insert a new waive run rather than update the key the pending rows
			// were under, and only an insert writes m_WaiveLines.
			PenaltyKey = 1;
			// An adjustment that needs approval and is not yet approved is only flagged for
			// submission; no run or adjustment is saved.
			if (!p_Approved && p_Adjustment.NeedsApproval)
			{
				p_ToSubmit = true;
				return Result.Success;
			}
			// The run is saved first so the adjustment can carry its new key.
			Result res = Add();
			p_Adjustment.Penalty.PenaltyKey = PenaltyKey;
			res += p_Adjustment.Add();
			return res;
		}

		/// <summary>
		/// Finds the latest run that charged the selected item (2 account, 3 bill, 4 line item) and
		/// makes it ReversalOfRun; key 1 when there is none.
		/// </summary>
		public Result GetLatestRunByType(int p_Mode)
		{
			// Any other mode leaves ReversalOfRun unchanged; the column name comes only from these
			// three fixed names.
			string column = p_Mode == 2 ? "AccountKey" : p_Mode == 3 ? "BillKey" : p_Mode == 4 ? "LineItemKey" : null;
			if (column == null)
			{
				return Result.Success;
			}
			long key = p_Mode == 2 ? Account.AccountKey : p_Mode == 3 ? Bill.BillKey : LineItem.LineItemKey;
			// Takes the highest key among positive charges from runs other than reverse and waive;
			// MAX gives NULL when there is none, which maps to 1.
			object latest = Db.Scalar("SELECT MAX(pli.PenaltyKey) FROM PenaltyLineItems pli JOIN Penalty p ON p.PenaltyKey = pli.PenaltyKey"
				+ " WHERE pli." + column + " = @p0 AND pli.Amount > 0 AND p.RunType NOT IN ('R', 'W')", key);
			ReversalOfRun.PenaltyKey = latest == null || latest == DBNull.Value ? 1 : Converter.CastToInt(latest);
			return Result.Success;
		}

		public DataTable LoadUserExceptions()
		{
			return Db.Query("SELECT UserExceptionKey AS USEREXCEPTIONKEY, AccountKey AS ACCOUNTKEY, ProcessKey AS PROCESSKEY, SeverityLevel, Message FROM UserException WHERE ProcessKey = @p0 AND ProcessType = 'Billing'", PenaltyKey);
		}

		public DataTable LoadBatchManagerLog()
		{
			return Schedule.LoadLog();
		}
		#endregion
	}

	/// <summary>
	/// The penalty run task's condition, kept by the scheduler as XML.
	/// </summary>
	[Serializable]
	public class PenaltyTaskCondition
	{
		public int PenaltyKey { get; set; }
		public int BillType { get; set; }
		public string BillingCycle { get; set; }
		public int MeterReadingRoute { get; set; }
		public string Group { get; set; }
		public string SubGroup { get; set; }
		public int CommitInterval { get; set; }
		public string Status { get; set; }
		public string RunBy { get; set; }
		public double LineItemsProcessed { get; set; }
	}

	public interface IPenaltyLineItems
	{
		IPenalty PenaltyRun { get; }
		ILineItem LineItem { get; }
		int LastPenaltyKey { get; }
		Result AddLastPenaltyKeyByLineItem();
		Result Add();
	}

	/// <summary>
	/// A penalty charge (or its taking back) of a run on a line item.
	/// </summary>
	public class PenaltyLineItems : IPenaltyLineItems
	{
		/// <summary>
		/// Callers set the keys on PenaltyRun and LineItem before calling the methods below.
		/// </summary>
		public IPenalty PenaltyRun { get; private set; }
		public ILineItem LineItem { get; private set; }
		public int LastPenaltyKey { get; private set; }

		/// <summary>
		/// Starts with an empty run and line item and LastPenaltyKey 1.
		/// </summary>
		public PenaltyLineItems()
		{
			PenaltyRun = new Penalty();
			LineItem = new LineItem();
			LastPenaltyKey = 1;
		}

		/// <summary>
		/// Records the latest run that charged the line item.
		/// </summary>
		public Result AddLastPenaltyKeyByLineItem()
		{
			// Takes the highest run key among positive rows for the line item; a line item never
			// charged gives CANTWAIVE and leaves LastPenaltyKey as it was.
			object latest = Db.Scalar("SELECT MAX(PenaltyKey) FROM PenaltyLineItems WHERE LineItemKey = @p0 AND Amount > 0", LineItem.LineItemKey);
			if (latest == null || latest == DBNull.Value)
			{
				return new Result(this, IsWaiveLineItems.CANTWAIVE, ResultSeverity.ApplicationError, "Line item " + LineItem.LineItemKey + " has no penalty to waive.");
			}
			LastPenaltyKey = Converter.CastToInt(latest);
			return Result.Success;
		}

		public Result Add()
		{
			// Inserts a zero-amount row for the line item under PenaltyRun's key, with the bill
			// and account taken from the line item's bill; if the line item does not exist, the
			// SELECT yields no row and nothing is inserted. Outstanding never treats zero-amount
			// rows as charges, and rows under a waive run's key are what ProcessWaivePenalty reads
			// as pending.
			Db.Execute("INSERT INTO PenaltyLineItems (PenaltyKey, LineItemKey, BillKey, AccountKey, Amount, LastPenaltyKey) SELECT @p0, li.LineItemKey, li.BillKey, b.AccountKey, 0, @p1"
				+ " FROM LineItem li JOIN Bill b ON b.BillKey = li.BillKey WHERE li.LineItemKey = @p2", PenaltyRun.PenaltyKey, LastPenaltyKey, LineItem.LineItemKey);
			return Result.Success;
		}
	}
}
