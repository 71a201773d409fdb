// Stand-in for the maker's platform core (Welririx.Core): results, defaults, conversions, the
// component factory, the strings file, the signed-in user and the SQLite data access. Only the
// members the penalty module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace Welririx.Core
{
	public enum ResultSeverity { Success, Information, NoDataFound, Warning, ApplicationError, Error, ErrorMustCancelOperation, Exception }

	/// <summary>Outcome of an operation; results add up with +, the worst severity decides.</summary>
	[Serializable]
	public class Result
	{
		public class Entry
		{
			public long Code; public ResultSeverity Severity; public string Message; public object Source;
		}
		private readonly List<Entry> m_Entries = new List<Entry>();

		public Result() { }
		public Result(object p_Source, long p_Code, ResultSeverity p_Severity, string p_Message) { Add(p_Source, p_Code, p_Severity, p_Message); }
		public Result(object p_Source, long p_Code, ResultSeverity p_Severity, string p_Message, Exception p_Ex) : this(p_Source, p_Code, p_Severity, p_Message + ": " + p_Ex.Message) { }
		public Result(long p_Code, ResultSeverity p_Severity, string p_Message) : this(null, p_Code, p_Severity, p_Message) { }
		public Result(long p_Code, ResultSeverity p_Severity, Exception p_Ex) : this(null, p_Code, p_Severity, p_Ex.Message) { }

		private void Add(object p_Source, long p_Code, ResultSeverity p_Severity, string p_Message)
		{
			m_Entries.Add(new Entry { Source = p_Source, Code = p_Code, Severity = p_Severity, Message = p_Message });
		}

		public static Result Success { get { return new Result(); } }
		public static Result NoDataFound { get { return new Result(null, 0, ResultSeverity.NoDataFound, "No data found."); } }

		public IList<Entry> Entries { get { return m_Entries; } }
		public bool IsSuccess { get { return !m_Entries.Any(e => e.Severity >= ResultSeverity.ApplicationError); } }
		public bool HasFailed { get { return !IsSuccess; } }
		public bool IsNoDataFound { get { return m_Entries.Any(e => e.Severity == ResultSeverity.NoDataFound); } }
		public long Code
		{
			get
			{
				Entry e = m_Entries.FirstOrDefault(x => x.Severity >= ResultSeverity.ApplicationError) ?? m_Entries.FirstOrDefault();
				return e == null ? 0 : e.Code;
			}
		}
		public string Message { get { return string.Join(" ", m_Entries.Where(e => e.Severity >= ResultSeverity.Warning).Select(e => e.Message)); } }

		public static Result operator +(Result a, Result b)
		{
			Result r = new Result();
			if (a != null) r.m_Entries.AddRange(a.m_Entries);
			if (b != null) r.m_Entries.AddRange(b.m_Entries);
			return r;
		}
		public override string ToString() { return Message; }
	}

	public class ResultException : Exception
	{
		public Result Result { get; private set; }
		public ResultException(Result p_Result) : base(p_Result.Message) { Result = p_Result; }
	}

	public static class NullDefault
	{
		public const string StringDefault = "";
		public const int IntDefault = 0;
		public const long LongDefault = 0;
		public const double DoubleDefault = 0d;
		public const bool BoolDefault = false;
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
	}

	public static class Converter
	{
		public static string CastToString(object p_Value)
		{
			if (p_Value == null || p_Value == DBNull.Value) return NullDefault.StringDefault;
			if (p_Value is DateTime) return ((DateTime)p_Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			return Convert.ToString(p_Value, CultureInfo.InvariantCulture);
		}
		public static int CastToInt(object p_Value)
		{
			// A string or a fractional number drops its fraction, as a cast does.
			try
			{
				if (p_Value == null || p_Value == DBNull.Value) return 0;
				if (p_Value is string) return (int)decimal.Parse((string)p_Value, CultureInfo.InvariantCulture);
				if (p_Value is double || p_Value is float || p_Value is decimal) return (int)Convert.ToDecimal(p_Value, CultureInfo.InvariantCulture);
				return Convert.ToInt32(p_Value, CultureInfo.InvariantCulture);
			}
			catch (FormatException) { return NullDefault.IntDefault; }
		}
		public static long CastToLong(object p_Value)
		{
			try { return p_Value == null || p_Value == DBNull.Value ? 0 : Convert.ToInt64(p_Value, CultureInfo.InvariantCulture); }
			catch (FormatException) { return NullDefault.LongDefault; }
		}
		public static decimal CastToDecimal(object p_Value)
		{
			try { return p_Value == null || p_Value == DBNull.Value ? 0 : Convert.ToDecimal(p_Value, CultureInfo.InvariantCulture); }
			catch (FormatException) { return 0; }
		}
		public static DateTime CastToDateTime(object p_Value)
		{
			if (p_Value == null || p_Value == DBNull.Value || CastToString(p_Value) == "") return NullDefault.DateTimeDefault;
			return p_Value is DateTime ? (DateTime)p_Value : DateTime.Parse(CastToString(p_Value), CultureInfo.InvariantCulture);
		}
	}

	/// <summary>What every business component can do.</summary>
	public interface IComponent
	{
		Result LoadByKey();
		Result CopyFrom(IComponent p_Source);
	}

	/// <summary>The components an applet works on, each under an ID (the first segment of a Bind path).</summary>
	[Serializable]
	public class ComponentList
	{
		private readonly Dictionary<string, object> m_Items = new Dictionary<string, object>();
		public void Add(object p_Component, string p_Id) { m_Items[p_Id] = p_Component; }
		public object GetByID(string p_Id) { object o; return m_Items.TryGetValue(p_Id, out o) ? o : null; }
		public T GetById<T>(string p_Id) where T : class { return GetByID(p_Id) as T; }
	}

	/// <summary>The strings file: one "id=text" a line, {0} placeholders.</summary>
	public class StringTable
	{
		private Dictionary<string, string> m_Strings;
		private Dictionary<string, string> Strings
		{
			get
			{
				if (m_Strings == null)
				{
					Dictionary<string, string> d = new Dictionary<string, string>();
					string path = Path.Combine(Db.BinDirectory, "Strings.txt");
					if (File.Exists(path))
						foreach (string line in File.ReadAllLines(path))
						{
							int i = line.IndexOf('=');
							if (i > 0 && !line.StartsWith("#")) d[line.Substring(0, i).Trim()] = line.Substring(i + 1);
						}
					m_Strings = d;
				}
				return m_Strings;
			}
		}
		public string LoadLocalString(string p_Id, object p_Owner, params object[] p_Args)
		{
			string s;
			if (!Strings.TryGetValue(p_Id, out s)) return p_Id;
			return p_Args == null || p_Args.Length == 0 ? s : string.Format(s, p_Args);
		}
		public Result LoadLocalString(ref string p_Value, object p_Owner, string p_Id)
		{
			string s;
			if (!Strings.TryGetValue(p_Id, out s)) return new Result(p_Owner, 0, ResultSeverity.Error, "String " + p_Id + " not found.");
			p_Value = s;
			return Result.Success;
		}
		public Result LoadStringFromResourceFile(ref string p_Value, string p_Id, string p_Family)
		{
			return LoadLocalString(ref p_Value, null, p_Id);
		}
	}

	/// <summary>SQLite data access for every component; a transaction begun on a thread is used by all calls on it.</summary>
	public static class Db
	{
		private static string s_Path;
		[ThreadStatic] private static SqliteConnection t_Connection;
		[ThreadStatic] private static SqliteTransaction t_Transaction;
		private static readonly object s_CreateLock = new object();

		public static string BinDirectory
		{
			get { return Path.GetDirectoryName(new Uri(typeof(Db).Assembly.CodeBase).LocalPath); }
		}

		/// <summary>The database file: WELRIRIX_DB, else the Database setting under the web root.</summary>
		public static string DatabasePath
		{
			get
			{
				if (s_Path == null)
				{
					string p = Environment.GetEnvironmentVariable("WELRIRIX_DB");
					if (string.IsNullOrEmpty(p))
						p = Path.Combine(Path.GetDirectoryName(BinDirectory), System.Configuration.ConfigurationManager.AppSettings["Database"] ?? "App_Data/welririx.db");
					s_Path = p;
				}
				return s_Path;
			}
			set { s_Path = value; }
		}

		/// <summary>Makes the database from the schema and seed files beside the assemblies when it is missing.</summary>
		public static void EnsureCreated()
		{
			lock (s_CreateLock)
			{
				if (File.Exists(DatabasePath)) return;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DatabasePath)));
				using (SqliteConnection c = new SqliteConnection("Data Source=" + DatabasePath))
				{
					c.Open();
					foreach (string f in new[] { "entities.sql", "penalty.sql", "seed.sql" })
						using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(Path.Combine(BinDirectory, f)), c))
							cmd.ExecuteNonQuery();
				}
			}
		}

		private static SqliteCommand Command(SqliteConnection c, string p_Sql, object[] p_Args)
		{
			SqliteCommand cmd = new SqliteCommand(p_Sql, c, t_Connection == c ? t_Transaction : null);
			for (int i = 0; i < p_Args.Length; i++)
			{
				object v = p_Args[i];
				if (v is DateTime) v = ((DateTime)v) == NullDefault.DateTimeDefault ? (object)DBNull.Value : ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				if (v is Enum) v = Convert.ToString(Convert.ToChar(v));
				cmd.Parameters.AddWithValue("@p" + i, v ?? DBNull.Value);
			}
			return cmd;
		}

		private static T Use<T>(Func<SqliteConnection, T> p_Work)
		{
			if (t_Connection != null) return p_Work(t_Connection);
			EnsureCreated();
			using (SqliteConnection c = new SqliteConnection("Data Source=" + DatabasePath + ";Default Timeout=30"))
			{
				c.Open();
				return p_Work(c);
			}
		}

		public static DataTable Query(string p_Sql, params object[] p_Args)
		{
			return Use(c =>
			{
				DataTable t = new DataTable();
				using (SqliteCommand cmd = Command(c, p_Sql, p_Args))
				using (IDataReader r = cmd.ExecuteReader())
					t.Load(r);
				return t;
			});
		}

		public static int Execute(string p_Sql, params object[] p_Args)
		{
			return Use(c => { using (SqliteCommand cmd = Command(c, p_Sql, p_Args)) return cmd.ExecuteNonQuery(); });
		}

		/// <summary>Runs an INSERT and gives the new row's key.</summary>
		public static int Insert(string p_Sql, params object[] p_Args)
		{
			return Use(c =>
			{
				using (SqliteCommand cmd = Command(c, p_Sql + "; SELECT last_insert_rowid();", p_Args))
					return Convert.ToInt32(cmd.ExecuteScalar());
			});
		}

		public static object Scalar(string p_Sql, params object[] p_Args)
		{
			return Use(c => { using (SqliteCommand cmd = Command(c, p_Sql, p_Args)) return cmd.ExecuteScalar(); });
		}

		public static void BeginTransaction()
		{
			EnsureCreated();
			t_Connection = new SqliteConnection("Data Source=" + DatabasePath + ";Default Timeout=30");
			t_Connection.Open();
			t_Transaction = t_Connection.BeginTransaction();
		}

		public static void EndTransaction(bool p_Commit)
		{
			if (t_Transaction == null) return;
			if (p_Commit) t_Transaction.Commit(); else t_Transaction.Rollback();
			t_Connection.Dispose();
			t_Transaction = null;
			t_Connection = null;
		}
	}
}

namespace Welririx.Core.Security
{
	public class Employee
	{
		public string EmployeeID { get; set; }
		public string Name { get; set; }
		public Employee() { EmployeeID = NullDefault.StringDefault; Name = NullDefault.StringDefault; }
	}

	public class UserInfo
	{
		public Employee Employee { get; set; }
	}

}

namespace Welririx.Security
{
	using System.Data;
	using Welririx.Core;
	using Welririx.Core.Security;

	/// <summary>The signed-in user. Sign-in is not rebuilt: one configured employee, and no licence.</summary>
	public class User
	{
		public Employee Employee { get; private set; }
		public UserInfo UserInfo { get; private set; }
		public User(Employee p_Employee) { Employee = p_Employee; UserInfo = new UserInfo { Employee = p_Employee }; }
		public bool HasLicense(string p_License) { return false; }

		public static User Current
		{
			get
			{
				string id = System.Configuration.ConfigurationManager.AppSettings["EmployeeID"] ?? "ADMIN";
				Employee e = new Employee { EmployeeID = id };
				DataTable t = Db.Query("SELECT Name FROM Employee WHERE EmployeeID = @p0", id);
				if (t.Rows.Count > 0) e.Name = Converter.CastToString(t.Rows[0][0]);
				return new User(e);
			}
		}
	}

}

namespace Welririx.Core.ServerApplication
{
	/// <summary>Kept so the namespace the applets import exists; the strings file reader.</summary>
	public class LocalStrings : Welririx.Core.StringTable { }
}

namespace Welririx.Core.Business
{
	using Welririx.Core;

	/// <summary>The application server: component factory, server clock and strings.</summary>
	public static class ServerApplication
	{
		public static StringTable Strings = new Welririx.Core.ServerApplication.LocalStrings();

		public static DateTime GetDateNow() { return DateTime.Now; }

		/// <summary>Makes a component by moniker (its full type name) from the loaded assemblies.</summary>
		public static object NewComponent(string p_Moniker, object p_User)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(p_Moniker, false);
				if (t != null) return Activator.CreateInstance(t);
			}
			return null;
		}

		/// <summary>Makes the one concrete class that implements the interface T.</summary>
		public static T NewComponent<T>(object p_User) where T : class
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic || !a.GetName().Name.StartsWith("Welririx")) continue;
				foreach (Type t in a.GetTypes())
					if (typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
						return (T)Activator.CreateInstance(t);
			}
			return null;
		}
	}
}
