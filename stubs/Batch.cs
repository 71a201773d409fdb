// Stand-in for the maker's batch server and scheduler (Welririx.Core.BatchProcessing,
// Welririx.Resources): a schedule row per task, run on a background thread inside the web
// process, with its log. Only what the penalty module calls.
using System;
using System.Data;
using System.Threading;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Resources
{
	public enum TimeScheduleType { Now, OneTime, Daily, Weekly, Monthly }
	public enum WeekOfMonth { FirstWeek, SecondWeek, ThirdWeek, FourthWeek, LastWeek }
}

namespace Welririx.Core.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>A schedule date may not lie in the past; one a minute old is taken as now.</summary>
		public static Result VerifyScheduleDate(this DateTime p_Date, ref DateTime p_Verified)
		{
			DateTime now = Welririx.Core.Business.ServerApplication.GetDateNow();
			if (p_Date < now.AddMinutes(-1))
				return new Result(null, 1, ResultSeverity.ApplicationError, "The schedule date " + p_Date + " is in the past.");
			p_Verified = p_Date < now ? now : p_Date;
			return Result.Success;
		}
	}
}

namespace Welririx.Core.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionCodeAttribute : Attribute { public TransactionCodeAttribute(string p_Code) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public class GUIDAttribute : Attribute { public GUIDAttribute(string p_Guid) { } }
}

namespace Welririx.Core.BatchProcessing
{
	using Welririx.Resources;

	public enum BatchTaskStatus { New, NotScheduled, Scheduled, Initializing, Initialized, Running, Stopping, Stopped, Halting, Halted }
	public enum BatchTaskLastInvocationStatus { None, Completed, Cancelled, Failed, Halting, Halted, Stopping, Stopped, Missed, Postponed, Bad, Error, SystemError, WaitingForRetry }
	public enum BatchScheduleStatus { NeedsToBeScheduled, Scheduled, Unscheduled }

	/// <summary>The component a schedule runs: it loads itself by the scheduled key and does its work.</summary>
	public interface IBatchTask
	{
		Result RunBatchTask(int p_ObjectKey, BatchSchedule p_Schedule);
	}

	/// <summary>The contract of a task's condition page in the calendar task scheduler.</summary>
	public interface ICalendarBasedTaskApplet
	{
		Result InitViewEx(object p_Key, string p_Id, string p_sConfig);
		Result OnValidate();
		Result GetCondition(int scheduleKey, out object condition);
		string TaskConfig { get; set; }
		string TaskConfigPageName { get; }
	}

	[Serializable]
	public class TimeSchedule
	{
		public DateTime StartingDate { get; set; }
		public TimeScheduleType ScheduleType { get; set; }
		public WeekOfMonth WeekOfMonth { get; set; }
	}

	[Serializable]
	public class BatchServer { public int ServerKey { get; set; } }

	[Serializable]
	public class BatchTask
	{
		public string TaskName { get; set; }
		public string TaskType { get; set; }
		public string Moniker { get; set; }
		public BatchTask() { TaskName = TaskType = Moniker = NullDefault.StringDefault; }

		/// <summary>Schedules the object's task to run once at the given time.</summary>
		public Result ScheduleToRun(DateTime p_When, int p_ObjectKey, BatchSchedule p_Schedule)
		{
			p_Schedule.TimeSchedule.StartingDate = p_When;
			p_Schedule.TimeSchedule.ScheduleType = TimeScheduleType.OneTime;
			p_Schedule.ScheduleStatus = BatchScheduleStatus.Scheduled;
			p_Schedule.TaskStatus = BatchTaskStatus.Scheduled;
			p_Schedule.ObjectKey = p_ObjectKey;
			return Result.Success;
		}
	}

	/// <summary>One scheduled task (table BatchSchedule); key 1 stands for "no schedule".</summary>
	[Serializable]
	public class BatchSchedule
	{
		public int ScheduleKey { get; set; }
		public int ObjectKey { get; set; }
		public BatchScheduleStatus ScheduleStatus { get; set; }
		public BatchTaskStatus TaskStatus { get; set; }
		public BatchTaskLastInvocationStatus LastInvocationStatus { get; set; }
		public TimeSchedule TimeSchedule { get; set; }
		public BatchTask Task { get; set; }
		public BatchServer Server { get; set; }

		public BatchSchedule() { Clear(); }

		public void Clear()
		{
			ScheduleKey = 1; ObjectKey = 0;
			ScheduleStatus = BatchScheduleStatus.NeedsToBeScheduled;
			TaskStatus = BatchTaskStatus.New;
			LastInvocationStatus = BatchTaskLastInvocationStatus.None;
			TimeSchedule = new TimeSchedule { StartingDate = NullDefault.DateTimeDefault };
			Task = new BatchTask();
			Server = new BatchServer();
		}

		/// <summary>Adds the schedule, or updates it when it has a key.</summary>
		public Result Save()
		{
			// A new task with a start time is scheduled; the poll runs it when that time comes.
			if (TaskStatus == BatchTaskStatus.New && TimeSchedule.StartingDate != NullDefault.DateTimeDefault)
				TaskStatus = BatchTaskStatus.Scheduled;
			object[] values = { ObjectKey, Task.TaskName, Task.TaskType, Task.Moniker, Server.ServerKey, TimeSchedule.StartingDate,
				TimeSchedule.ScheduleType.ToString(), ScheduleStatus.ToString(), TaskStatus.ToString(), LastInvocationStatus.ToString() };
			if (ScheduleKey > 1)
			{
				object[] args = new object[values.Length + 1];
				values.CopyTo(args, 0);
				args[values.Length] = ScheduleKey;
				Db.Execute("UPDATE BatchSchedule SET ObjectKey=@p0, TaskName=@p1, TaskType=@p2, Moniker=@p3, ServerKey=@p4, StartingDate=@p5, ScheduleType=@p6, ScheduleStatus=@p7, TaskStatus=@p8, LastInvocationStatus=@p9 WHERE ScheduleKey=@p10", args);
			}
			else
			{
				ScheduleKey = Db.Insert("INSERT INTO BatchSchedule (ObjectKey, TaskName, TaskType, Moniker, ServerKey, StartingDate, ScheduleType, ScheduleStatus, TaskStatus, LastInvocationStatus) VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)", values);
			}
			return Result.Success;
		}

		public Result Load(int p_ScheduleKey)
		{
			DataTable t = Db.Query("SELECT * FROM BatchSchedule WHERE ScheduleKey = @p0", p_ScheduleKey);
			if (t.Rows.Count == 0) { Clear(); return Result.NoDataFound; }
			DataRow r = t.Rows[0];
			ScheduleKey = p_ScheduleKey;
			ObjectKey = Converter.CastToInt(r["ObjectKey"]);
			Task = new BatchTask { TaskName = Converter.CastToString(r["TaskName"]), TaskType = Converter.CastToString(r["TaskType"]), Moniker = Converter.CastToString(r["Moniker"]) };
			Server = new BatchServer { ServerKey = Converter.CastToInt(r["ServerKey"]) };
			TimeSchedule = new TimeSchedule
			{
				StartingDate = Converter.CastToDateTime(r["StartingDate"]),
				ScheduleType = (TimeScheduleType)Enum.Parse(typeof(TimeScheduleType), Converter.CastToString(r["ScheduleType"]))
			};
			ScheduleStatus = (BatchScheduleStatus)Enum.Parse(typeof(BatchScheduleStatus), Converter.CastToString(r["ScheduleStatus"]));
			TaskStatus = (BatchTaskStatus)Enum.Parse(typeof(BatchTaskStatus), Converter.CastToString(r["TaskStatus"]));
			LastInvocationStatus = (BatchTaskLastInvocationStatus)Enum.Parse(typeof(BatchTaskLastInvocationStatus), Converter.CastToString(r["LastInvocationStatus"]));
			return Result.Success;
		}

		public static void SetStatus(int p_ScheduleKey, BatchTaskStatus p_Status, BatchTaskLastInvocationStatus? p_Last)
		{
			Db.Execute("UPDATE BatchSchedule SET TaskStatus=@p0, LastInvocationStatus=COALESCE(@p1, LastInvocationStatus) WHERE ScheduleKey=@p2",
				p_Status.ToString(), p_Last.HasValue ? p_Last.Value.ToString() : null, p_ScheduleKey);
		}

		public static BatchTaskStatus GetStatus(int p_ScheduleKey)
		{
			return (BatchTaskStatus)Enum.Parse(typeof(BatchTaskStatus), Converter.CastToString(Db.Scalar("SELECT TaskStatus FROM BatchSchedule WHERE ScheduleKey=@p0", p_ScheduleKey)));
		}

		/// <summary>The batch log lines of this schedule.</summary>
		public DataTable LoadLog()
		{
			return Db.Query("SELECT LogKey, LogTime, Message FROM BatchLog WHERE ScheduleKey = @p0 ORDER BY LogKey", ScheduleKey);
		}

		public static void Log(int p_ScheduleKey, string p_Message)
		{
			Db.Execute("INSERT INTO BatchLog (ScheduleKey, LogTime, Message) VALUES (@p0, @p1, @p2)", p_ScheduleKey, DateTime.Now, p_Message);
		}
	}

	/// <summary>The batch server: runs a due schedule's task on a background thread; a short poll runs later ones when due.</summary>
	public static class BatchManagerProxy
	{
		private static readonly object s_Lock = new object();
		private static Timer s_Poll;

		public static void EnqueueWelririxBatchTask(BatchSchedule p_Schedule)
		{
			StartPolling();
			if (p_Schedule.ScheduleKey > 1 && p_Schedule.TimeSchedule.StartingDate <= DateTime.Now.AddSeconds(1)) Start(p_Schedule.ScheduleKey);
		}

		public static void EnqueueWelririxBatchTask(int p_ObjectKey, BatchSchedule p_Schedule)
		{
			EnqueueWelririxBatchTask(p_Schedule);
		}

		public static void StartPolling()
		{
			lock (s_Lock)
				if (s_Poll == null)
					s_Poll = new Timer(delegate
					{
						try
						{
							foreach (DataRow r in Db.Query("SELECT ScheduleKey FROM BatchSchedule WHERE TaskStatus = 'Scheduled' AND StartingDate <= @p0", DateTime.Now).Rows)
								Start(Converter.CastToInt(r[0]));
						}
						catch (Exception) { }
					}, null, 2000, 2000);
		}

		/// <summary>Marks the schedule running (once) and runs it on its own thread.</summary>
		private static void Start(int p_ScheduleKey)
		{
			lock (s_Lock)
			{
				if (Db.Execute("UPDATE BatchSchedule SET TaskStatus = 'Running' WHERE ScheduleKey = @p0 AND TaskStatus IN ('New', 'Scheduled', 'NotScheduled', 'Initialized')", p_ScheduleKey) == 0)
					return;
			}
			new Thread(() => Run(p_ScheduleKey)) { IsBackground = true }.Start();
		}

		private static void Run(int p_ScheduleKey)
		{
			BatchSchedule schedule = new BatchSchedule();
			schedule.Load(p_ScheduleKey);
			BatchSchedule.Log(p_ScheduleKey, "Task " + schedule.Task.TaskName + " started.");
			BatchTaskLastInvocationStatus last;
			try
			{
				IBatchTask task = Welririx.Core.Business.ServerApplication.NewComponent(schedule.Task.Moniker, null) as IBatchTask;
				Result res = task == null ? new Result(null, 1, ResultSeverity.Error, "No task " + schedule.Task.Moniker) : task.RunBatchTask(schedule.ObjectKey, schedule);
				BatchTaskStatus now = BatchSchedule.GetStatus(p_ScheduleKey);
				last = !res.IsSuccess ? BatchTaskLastInvocationStatus.Failed
					: now == BatchTaskStatus.Stopping || now == BatchTaskStatus.Halting ? BatchTaskLastInvocationStatus.Halted
					: BatchTaskLastInvocationStatus.Completed;
				if (!res.IsSuccess) BatchSchedule.Log(p_ScheduleKey, res.Message);
			}
			catch (Exception ex)
			{
				last = BatchTaskLastInvocationStatus.Failed;
				BatchSchedule.Log(p_ScheduleKey, ex.Message);
			}
			BatchSchedule.SetStatus(p_ScheduleKey, last == BatchTaskLastInvocationStatus.Halted ? BatchTaskStatus.Halted : BatchTaskStatus.Stopped, last);
			BatchSchedule.Log(p_ScheduleKey, "Task ended: " + last + ".");
		}
	}
}
