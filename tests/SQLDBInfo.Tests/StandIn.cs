using System;
using System.IO;
using SqlServerStandIn;

namespace BELSATEC.Tools.SQLDBInfo.Tests
{
	/// <summary>The SQL Server stand-in, started once in-process on a free port, with the sample database.</summary>
	static class StandIn
	{
		static readonly Server Running = new Server(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases"));

		public static string ConnectionString(string Database)
		{
			return "Data Source=127.0.0.1," + Running.Port + ";Initial Catalog=" + Database + ";User ID=sa;Password=any";
		}
	}
}
