using System;
using System.IO;
using Dallerex.DesktopSqlCe;

namespace DesktopSqlCe.Tests
{
	// A fresh device folder and an open database on it, as the library's callers open one.
	public class Device : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "sqlce-test-" + Guid.NewGuid().ToString("N"));
		public readonly Pipe Pipe = new Pipe();
		public readonly SqlCeDatabase Db;

		public Device()
		{
			Directory.CreateDirectory(Path.Combine(Root, "My Documents"));
			Environment.SetEnvironmentVariable("SQLCE_DEVICE_ROOT", Root);
			Pipe.OpenRAPI();
			Db = new SqlCeDatabase(Pipe, "\\My Documents\\Test.sdf");
			if (!Db.Create(true)) throw new SqlCeException(Pipe);
		}

		public int Run(string sql)
		{
			SqlCeCmd cmd = new SqlCeCmd(Db, sql);
			return cmd.Execute();
		}

		// The table with its schema, as a fresh load of the database's schema gives it.
		public SqlCeTable Load(string name)
		{
			Db.LoadSchema();
			SqlCeTable t = Db.Tables[name];
			t.LoadSchema();
			return t;
		}

		public void Dispose()
		{
			Db.Dispose();
			Pipe.Dispose();
			Directory.Delete(Root, true);
		}
	}
}
