/*
 * Covers how a database is reached: opening over RAPI and over a socket through connection
 * strings, and failures from a wrong password, a missing file or an unknown host, with their
 * messages. It also covers serial port listing and opening, the licence check and device file
 * listing. The tests that use a Device get a fresh temporary folder holding \My Documents\Test.sdf
 * over an open pipe.
 */
using System;
using System.Data;
using System.IO;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace DesktopSqlCe.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectionOpensDatabaseOverRapiAndSocket()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE Shop (Id int)");
				// A closed database reports version 0. Opened again through a connection, it
				// reports 3.
				dev.Db.Close();
				Assert.False(dev.Db.IsOpen);
				Assert.Equal(0, dev.Db.Version);

				SqlCeConnection rapi = new SqlCeConnection("Data Source=\\My Documents\\Test.sdf");
				rapi.Open();
				Assert.True(rapi.SqlCeDatabase.IsOpen);
				Assert.Equal(3, rapi.SqlCeDatabase.Version);
				rapi.Close();

				// The dssce:ip and dssce:port keys switch the connection to a socket. The path is
				// given in different case and still finds the file holding Shop.
				SqlCeConnection sock = new SqlCeConnection("Data Source=\\my documents\\test.sdf; dssce:ip=127.0.0.1; dssce:port=5691");
				sock.Open();
				Assert.False(sock.UsingRapi);
				sock.SqlCeDatabase.LoadSchema();
				Assert.Equal("Shop", sock.SqlCeDatabase.Tables[0].Name);
				sock.Close();
			}
		}
	
		[Fact]
		public void PasswordMissingFileAndBadHostFail()
		{
			using (Device dev = new Device())
			{
				SqlCeDatabase db = new SqlCeDatabase(dev.Pipe, "\\My Documents\\Secret.sdf");
				db.Password = "pw";
				Assert.True(db.Create(false));
				// Create(false) refuses an existing file, while Create(true) below replaces it
				// under the new password.
				Assert.False(db.Create(false));
				db.Close();
				db.Password = "wrong";
				Assert.False(db.Open());
				Assert.Contains("password", new SqlCeException(dev.Pipe).Message);
				db.Password = "pw";
				Assert.True(db.Open());
				db.LoadSchema();
				Assert.Equal(0, db.Tables.Count);

				SqlCeDatabase missing = new SqlCeDatabase(dev.Pipe, "\\My Documents\\None.sdf");
				Assert.False(missing.Open());

				// The connection string's password keeps its case; a failed open throws and
				// leaves the connection's own pipe closed.
				db.Close();
				db.Password = "Pw";
				Assert.True(db.Create(true));
				db.Close();
				// The password keeps its case: Pw, not pw, opens the recreated file.
				SqlCeConnection conn = new SqlCeConnection("Data Source=\\My Documents\\Secret.sdf; SSCE:Database Password=Pw");
				conn.Open();
				Assert.True(conn.SqlCeDatabase.IsOpen);
				conn.Close();
				SqlCeConnection none = new SqlCeConnection("Data Source=\\My Documents\\None.sdf");
				Assert.Contains("cannot be found", Assert.Throws<SqlCeException>(() => none.Open()).Message);
				Assert.False(none.Pipe.IsOpen);
				Assert.Equal(ConnectionState.Closed, none.State);
				// The device pipe is still open, so opening it again throws.
				Assert.Throws<PipeException>(() => dev.Pipe.OpenRAPI());
			}
			Pipe far = new Pipe();
			PipeException ex = Assert.Throws<PipeException>(() => far.OpenSocket("no-such-host.invalid", 5691));
			Assert.Equal("Failed to get the host address", ex.Message);
		}

		[Fact]
		public void SerialPortsAreListedAndOpened()
		{
			// A null list counts as no ports. The count must match the ttyS entries under /dev,
			// and the first port is opened with the \\.\ prefix.
			string[] ports = Pipe.EnumeratePorts() ?? new string[0];
			Assert.Equal(Directory.GetFiles("/dev", "ttyS*").Length, ports.Length);
			if (ports.Length > 0)
			{
				Pipe pipe = new Pipe();
				pipe.OpenSerial("\\\\.\\" + ports[0], 19200);
				Assert.True(pipe.IsOpen);
				pipe.Dispose();
			}
			Assert.Throws<PipeException>(() => new Pipe().OpenSerial("COM99", 19200));
		}

		[Fact]
		public void LicenceIsAlwaysRefused()
		{
			License lic = new License("user", "KEY-1234");
			Assert.False(lic.IsValid);
			Assert.Equal(0, SqlCeApi.ExpireLeft());
		}

		[Fact]
		public void FileBrowserListsDatabasesAndFolders()
		{
			using (Device dev = new Device())
			{
				// A subfolder and a .txt file are added so that each pattern has something to
				// leave out. The lower-case pattern still matches My Documents.
				Directory.CreateDirectory(Path.Combine(dev.Root, "My Documents", "Archive"));
				File.WriteAllBytes(Path.Combine(dev.Root, "My Documents", "notes.txt"), new byte[10]);
				CeFileBrowser files = new CeFileBrowser(dev.Pipe, "\\my documents\\*.sdf", 0);
				Assert.Equal(1, files.FileCount);
				Assert.Equal("Test.sdf", files[0].m_strFileName);
				Assert.Equal((ulong)new FileInfo(Path.Combine(dev.Root, "My Documents", "Test.sdf")).Length, files[0].m_ulFileSize);
				Assert.True((DateTime.Now - files[0].m_dtLastWrite).TotalMinutes < 5);
				CeFileBrowser dirs = new CeFileBrowser(dev.Pipe, "\\My Documents\\*", (uint)FileAttribute.Directory);
				Assert.Equal(1, dirs.FileCount);
				Assert.Equal((uint)FileAttribute.Directory, dirs[0].m_dwAttr);

				// The length is set to 5 << 30 = 5368709120 bytes without writing any data. This
				// size is beyond 32 bits and must come back whole.
				using (FileStream big = File.Create(Path.Combine(dev.Root, "My Documents", "Big.sdf")))
					big.SetLength(5L << 30);
				Assert.Equal(5UL << 30, new CeFileBrowser(dev.Pipe, "\\My Documents\\Big.*", 0)[0].m_ulFileSize);
			}
		}
	}
}
