using System;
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
				dev.Db.Close();
				Assert.False(dev.Db.IsOpen);
				Assert.Equal(0, dev.Db.Version);

				SqlCeConnection rapi = new SqlCeConnection("Data Source=\\My Documents\\Test.sdf");
				rapi.Open();
				Assert.True(rapi.SqlCeDatabase.IsOpen);
				Assert.Equal(3, rapi.SqlCeDatabase.Version);
				rapi.Close();

				SqlCeConnection sock = new SqlCeConnection("Data Source=\\my documents\\test.sdf; dssce:ip=127.0.0.1; dssce:port=5691");
				sock.Open();
				Assert.False(sock.UsingRapi);
				sock.SqlCeDatabase.LoadSchema();
				Assert.Equal("Shop", sock.SqlCeDatabase.Tables[0].Name);
				sock.Close();
			}
		}
	}
}
