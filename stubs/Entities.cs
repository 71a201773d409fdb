// Stand-in for the other billing modules' entities (accounts, bills, line items, bill types,
// cycles, routes, groups, adjustments, process log): small working replacements on the same
// SQLite database, with only the members the penalty module calls.
using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Business
{
	public enum UserExceptionSeverityLevel { Information, Warning, Error }
	public enum UserExceptionProcessType { Billing }
}

namespace Welririx.MeterManagement.Water
{
	public interface IRoute : IComponent
	{
		int RouteKey { get; set; }
		string RouteId { get; set; }
		Result LoadByID();
	}

	/// <summary>A meter reading route; key 1 stands for "any route".</summary>
	[Serializable]
	public class Route : IRoute
	{
		public int RouteKey { get; set; }
		public string RouteId { get; set; }
		public Route() { RouteKey = 1; RouteId = NullDefault.StringDefault; }
		public Result LoadByKey() { return Load(Db.Query("SELECT RouteKey, RouteId FROM Route WHERE RouteKey = @p0", RouteKey)); }
		public Result LoadByID() { return Load(Db.Query("SELECT RouteKey, RouteId FROM Route WHERE RouteId = @p0", RouteId)); }
		private Result Load(DataTable t)
		{
			if (t.Rows.Count == 0) return Result.NoDataFound;
			RouteKey = Converter.CastToInt(t.Rows[0][0]);
			RouteId = Converter.CastToString(t.Rows[0][1]);
			return Result.Success;
		}
		public Result CopyFrom(IComponent p_Source) { Route r = (Route)p_Source; RouteKey = r.RouteKey; RouteId = r.RouteId; return Result.Success; }
	}
}

namespace Welririx.BillingCommon
{
	using Welririx.Billing;

	public interface IAdjustment
	{
		int AdjustmentKey { get; }
		ILineItemSetup AdjustmentTypeSetup { get; set; }
		AdjustmentReason Reason { get; }
		IAccount Account { get; }
		IBill Bill { get; }
		decimal Amount { get; set; }
		DateTime AdjustmentDateTime { get; set; }
		DateTime AddedDateTime { get; set; }
		Welririx.Core.Security.Employee AdjustedBy { get; set; }
		PenaltyReference Penalty { get; }
		string Status { get; set; }
		bool NeedsApproval { get; }
		Result Add();
		Result Update();
	}

	[Serializable] public class LogType { public string Code { get; set; } }
	[Serializable] public class AdjustmentReason { public LogType LogType { get; private set; } public AdjustmentReason() { LogType = new LogType { Code = NullDefault.StringDefault }; } }
	[Serializable] public class PenaltyReference { public int PenaltyKey { get; set; } }
}

namespace Welririx.Billing.BillingCommon
{
	/// <summary>The billing process log: system exceptions of a process, by its key.</summary>
	public static class ProcessLog
	{
		public static FreeFormPager GetSystemExceptions(int p_ProcessKey, Welririx.Core.Business.UserExceptionProcessType p_Type)
		{
			return new FreeFormPager("SELECT ProcessLogKey, LogTime, SeverityLevel, Message FROM ProcessLog WHERE ProcessKey = @p0 AND ProcessType = @p1", p_ProcessKey, p_Type.ToString());
		}
		public static void Write(int p_ProcessKey, Welririx.Core.Business.UserExceptionProcessType p_Type, string p_Message)
		{
			Db.Execute("INSERT INTO ProcessLog (ProcessKey, ProcessType, SeverityLevel, Message, LogTime) VALUES (@p0, @p1, 'Error', @p2, @p3)", p_ProcessKey, p_Type.ToString(), p_Message, DateTime.Now);
		}
	}
}

namespace Welririx.Billing
{
	using Welririx.BillingCommon;

	public interface ICodeEntity : IComponent { string Code { get; set; } }
	public interface ICycle : ICodeEntity { }
	public interface IAccountGroup : ICodeEntity { }
	public interface ISubGroup : ICodeEntity { }

	/// <summary>An entity known by its code (cycle, account group, subgroup).</summary>
	[Serializable]
	public abstract class CodeEntity : ICodeEntity
	{
		public string Code { get; set; }
		protected CodeEntity() { Code = NullDefault.StringDefault; }
		public Result LoadByKey()
		{
			return Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM " + GetType().Name + " WHERE Code = @p0", Code)) == 0 ? Result.NoDataFound : Result.Success;
		}
		public Result CopyFrom(IComponent p_Source) { Code = ((ICodeEntity)p_Source).Code; return Result.Success; }
	}
	[Serializable] public class Cycle : CodeEntity, ICycle { }
	[Serializable] public class AccountGroup : CodeEntity, IAccountGroup { }
	[Serializable] public class SubGroup : CodeEntity, ISubGroup { }

	public interface ILineItemSetup
	{
		int LineItemSetupKey { get; set; }
		string Code { get; set; }
		bool NeedsApproval { get; }
	}

	[Serializable]
	public class LineItemSetup : ILineItemSetup
	{
		public int LineItemSetupKey { get; set; }
		public string Code { get; set; }
		public LineItemSetup() { LineItemSetupKey = 1; Code = NullDefault.StringDefault; }
		/// <summary>Whether an adjustment with this code must be approved before it posts.</summary>
		public bool NeedsApproval
		{
			get { return Converter.CastToInt(Db.Scalar("SELECT NeedsApproval FROM LineItemSetup WHERE LineItemSetupKey = @p0", Key)) == 1; }
		}
		/// <summary>The key of the code when one is typed, else the key held.</summary>
		public int Key
		{
			get { object k = Code.Trim().Length > 0 ? Db.Scalar("SELECT LineItemSetupKey FROM LineItemSetup WHERE Code = @p0", Code.Trim()) : null; return k == null ? LineItemSetupKey : Converter.CastToInt(k); }
		}
		public static LineItemSetup Load(int p_Key)
		{
			return new LineItemSetup { LineItemSetupKey = p_Key, Code = Converter.CastToString(Db.Scalar("SELECT Code FROM LineItemSetup WHERE LineItemSetupKey = @p0", p_Key)) };
		}
	}

	public interface IBillType : IComponent
	{
		int BillTypeKey { get; set; }
		string BillType { get; set; }
		decimal PenaltyRate { get; }
		ILineItemSetup WaivePenaltyDefaultCode { get; }
		LogType WaivePenaltyLog { get; }
	}

	/// <summary>A bill type with its penalty rate (none: no penalty) and default waive code and log; key 1 stands for "any".</summary>
	[Serializable]
	public class BillType : IBillType
	{
		public int BillTypeKey { get; set; }
		string IBillType.BillType { get { return Code; } set { Code = value; } }
		public string Code { get; set; }
		public decimal PenaltyRate { get; private set; }
		public ILineItemSetup WaivePenaltyDefaultCode { get; private set; }
		public LogType WaivePenaltyLog { get; private set; }
		public BillType() { BillTypeKey = 1; Code = NullDefault.StringDefault; WaivePenaltyDefaultCode = new LineItemSetup(); WaivePenaltyLog = new LogType { Code = NullDefault.StringDefault }; }
		public Result LoadByKey() { return Load(Db.Query("SELECT * FROM BillType WHERE BillTypeKey = @p0", BillTypeKey)); }
		internal Result Load(DataTable t)
		{
			if (t.Rows.Count == 0) return Result.NoDataFound;
			DataRow r = t.Rows[0];
			BillTypeKey = Converter.CastToInt(r["BillTypeKey"]);
			Code = Converter.CastToString(r["BillType"]);
			PenaltyRate = Converter.CastToDecimal(r["PenaltyRate"]);
			WaivePenaltyDefaultCode = LineItemSetup.Load(Converter.CastToInt(r["WaivePenaltyCodeKey"]));
			WaivePenaltyLog = new LogType { Code = Converter.CastToString(r["WaivePenaltyLogCode"]) };
			return Result.Success;
		}
		public Result CopyFrom(IComponent p_Source) { BillType b = (BillType)p_Source; BillTypeKey = b.BillTypeKey; Code = b.Code; return Result.Success; }
	}

	public interface IBillTypeCollection
	{
		Result LoadBillTypes(string p_BillType, string p_Status);
		object this[int p_Index] { get; }
	}

	public class BillTypeCollection : IBillTypeCollection
	{
		private readonly List<BillType> m_Items = new List<BillType>();
		public object this[int p_Index] { get { return m_Items[p_Index]; } }
		public Result LoadBillTypes(string p_BillType, string p_Status)
		{
			m_Items.Clear();
			foreach (DataRow r in Db.Query("SELECT * FROM BillType WHERE BillType = @p0 AND Status = @p1 AND BillTypeKey > 1", p_BillType, p_Status).Rows)
			{
				BillType b = new BillType();
				b.Load(r.Table.Clone().Rows.Add(r.ItemArray).Table);
				m_Items.Add(b);
			}
			return m_Items.Count == 0 ? Result.NoDataFound : Result.Success;
		}
	}

	public interface IAccount : IComponent { int AccountKey { get; set; } }

	[Serializable]
	public class Account : IAccount
	{
		public int AccountKey { get; set; }
		public Result LoadByKey() { return Converter.CastToInt(Db.Scalar("SELECT COUNT(*) FROM Account WHERE AccountKey = @p0", AccountKey)) == 0 ? Result.NoDataFound : Result.Success; }
		public Result CopyFrom(IComponent p_Source) { AccountKey = ((IAccount)p_Source).AccountKey; return Result.Success; }
	}

	public interface IBill : IComponent
	{
		long BillKey { get; set; }
		IBillType BillType { get; }
		IAccount Account { get; }
		DateTime DueDate { get; }
	}

	[Serializable]
	public class Bill : IBill
	{
		public long BillKey { get; set; }
		public IBillType BillType { get; private set; }
		public IAccount Account { get; private set; }
		public DateTime DueDate { get; private set; }
		public Bill() { BillType = new BillType(); Account = new Account(); }
		public Result LoadByKey()
		{
			DataTable t = Db.Query("SELECT AccountKey, BillTypeKey, DueDate FROM Bill WHERE BillKey = @p0", BillKey);
			if (t.Rows.Count == 0) return Result.NoDataFound;
			Account.AccountKey = Converter.CastToInt(t.Rows[0][0]);
			BillType.BillTypeKey = Converter.CastToInt(t.Rows[0][1]);
			DueDate = Converter.CastToDateTime(t.Rows[0][2]);
			return BillType.LoadByKey();
		}
		public Result CopyFrom(IComponent p_Source) { BillKey = ((IBill)p_Source).BillKey; return LoadByKey(); }
	}

	public interface ILineItem : IComponent
	{
		long LineItemKey { get; set; }
		IBill Bill { get; }
	}

	[Serializable]
	public class LineItem : ILineItem
	{
		public long LineItemKey { get; set; }
		public IBill Bill { get; private set; }
		public LineItem() { Bill = new Bill(); }
		public Result LoadByKey()
		{
			object bill = Db.Scalar("SELECT BillKey FROM LineItem WHERE LineItemKey = @p0", LineItemKey);
			if (bill == null) return Result.NoDataFound;
			Bill.BillKey = Converter.CastToLong(bill);
			return Bill.LoadByKey();
		}
		public Result CopyFrom(IComponent p_Source) { LineItemKey = ((ILineItem)p_Source).LineItemKey; return LoadByKey(); }

		/// <summary>Adds a line item to a bill; Kind is C for a charge, P for a penalty, A for an adjustment.</summary>
		public static long Add(long p_BillKey, int p_SetupKey, string p_Kind, string p_Description, decimal p_Amount)
		{
			return Db.Insert("INSERT INTO LineItem (BillKey, LineItemSetupKey, Kind, Description, Amount, PaidAmount, AddedDateTime) VALUES (@p0, @p1, @p2, @p3, @p4, 0, @p5)",
				p_BillKey, p_SetupKey, p_Kind, p_Description, p_Amount, DateTime.Now);
		}
	}

	public interface IBillCollection
	{
		Result LoadPenaltyBills(List<int> p_PenaltyKeys, ref FreeFormPager p_Pager);
	}

	public class BillCollection : IBillCollection
	{
		/// <summary>The bills the given penalty runs charged or took back, with the run's amount on each.</summary>
		public Result LoadPenaltyBills(List<int> p_PenaltyKeys, ref FreeFormPager p_Pager)
		{
			List<string> keys = new List<string>();
			for (int i = 0; i < p_PenaltyKeys.Count; i++) keys.Add("@p" + i);
			object[] args = new object[p_PenaltyKeys.Count];
			for (int i = 0; i < args.Length; i++) args[i] = p_PenaltyKeys[i];
			p_Pager = new FreeFormPager("SELECT b.BillKey AS \"Bill.BillKey\", b.AccountKey AS \"Bill.Account.AccountKey\", bt.BillType AS \"Bill.BillType.BillType\", b.DueDate AS \"Bill.DueDate\", pli.PenaltyKey AS \"Penalty.PenaltyKey\", SUM(pli.Amount) AS \"Penalty.Amount\""
				+ " FROM PenaltyLineItems pli JOIN Bill b ON b.BillKey = pli.BillKey JOIN BillType bt ON bt.BillTypeKey = b.BillTypeKey"
				+ " WHERE pli.PenaltyKey IN (" + (keys.Count == 0 ? "NULL" : string.Join(",", keys)) + ") GROUP BY b.BillKey, pli.PenaltyKey", args);
			return Result.Success;
		}
	}

	/// <summary>An account adjustment: posting it adds a line item of its amount to the bill, under its code.</summary>
	[Serializable]
	public class Adjustment : IAdjustment
	{
		public int AdjustmentKey { get; private set; }
		public ILineItemSetup AdjustmentTypeSetup { get; set; }
		public AdjustmentReason Reason { get; private set; }
		public IAccount Account { get; private set; }
		public IBill Bill { get; private set; }
		public decimal Amount { get; set; }
		public DateTime AdjustmentDateTime { get; set; }
		public DateTime AddedDateTime { get; set; }
		public Welririx.Core.Security.Employee AdjustedBy { get; set; }
		public PenaltyReference Penalty { get; private set; }
		public string Status { get; set; }
		public bool NeedsApproval { get { return AdjustmentTypeSetup.NeedsApproval; } }
		public Adjustment()
		{
			AdjustmentTypeSetup = new LineItemSetup(); Reason = new AdjustmentReason(); Account = new Account(); Bill = new Bill();
			Penalty = new PenaltyReference { PenaltyKey = 1 }; AdjustedBy = new Welririx.Core.Security.Employee(); Status = "Posted";
		}

		public Result Add()
		{
			AdjustmentTypeSetup.LineItemSetupKey = ((LineItemSetup)AdjustmentTypeSetup).Key;
			long line = LineItem.Add(Bill.BillKey, AdjustmentTypeSetup.LineItemSetupKey, "A", "Adjustment " + AdjustmentTypeSetup.Code, Amount);
			AdjustmentKey = Db.Insert("INSERT INTO Adjustment (AccountKey, BillKey, LineItemKey, LineItemSetupKey, LogTypeCode, Amount, PenaltyKey, Status, AdjustedBy, AdjustmentDateTime, AddedDateTime) VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10)",
				Account.AccountKey, Bill.BillKey, line, AdjustmentTypeSetup.LineItemSetupKey, Reason.LogType.Code, Amount, Penalty.PenaltyKey, Status, AdjustedBy.EmployeeID, AdjustmentDateTime, AddedDateTime);
			return Result.Success;
		}

		public Result Update()
		{
			if (AdjustmentKey == 0) return Add();
			Db.Execute("UPDATE Adjustment SET PenaltyKey = @p0, Status = @p1 WHERE AdjustmentKey = @p2", Penalty.PenaltyKey, Status, AdjustmentKey);
			return Result.Success;
		}
	}
}
