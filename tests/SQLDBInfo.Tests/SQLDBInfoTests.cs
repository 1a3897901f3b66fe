/*
 * Runs SQLDBInfo.GetDBInfo end to end against the in-process server from StandIn at each of the
 * three detail levels. It checks both the saved raw XML and the text written through a small
 * stylesheet. Each test instance gets its own temporary folder, which the constructor creates and
 * Dispose deletes with its contents. A second test feeds bad arguments and an unknown database,
 * then checks the exception messages and that no output file appears.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace BELSATEC.Tools.SQLDBInfo.Tests
{
	public class SQLDBInfoTests : IDisposable
	{
		readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		readonly string XSLFile;

		public SQLDBInfoTests()
		{
			Directory.CreateDirectory(Folder);
			XSLFile = Path.Combine(Folder, "count.xsl");
			// The stylesheet reduces the report to one line such as "Sales: 3 tables", so Extract
			// can check the output without parsing HTML.
			File.WriteAllText(XSLFile, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>"
				+ "<xsl:template match=\"/\"><xsl:value-of select=\"SQLDBInfo/MainInfo/DBName\"/>: <xsl:value-of select=\"count(//Tables)\"/> tables</xsl:template></xsl:stylesheet>");
		}

		public void Dispose() { Directory.Delete(Folder, true); }

		/// <summary>
		/// Every call reuses the same raw and output paths. The false/false, true/false and
		/// true/true arguments give levels (A), (B) and (C).
		/// </summary>
		XmlDocument Extract(bool IncludeDetails, bool IncludeCodes)
		{
			string Raw = Path.Combine(Folder, "raw.xml"), Output = Path.Combine(Folder, "out.txt");
			SQLDBInfo.GetDBInfo(StandIn.ConnectionString("Sales"), Raw, XSLFile, Output, IncludeDetails, IncludeCodes);
			Assert.Equal("Sales: 3 tables", File.ReadAllText(Output));
			XmlDocument Doc = new XmlDocument();
			Doc.Load(Raw);
			return Doc;
		}

		static string Value(XmlDocument Doc, string XPath)
		{
			XmlNode Node = Doc.SelectSingleNode(XPath);
			// Returns null instead of throwing when nothing matches, so Assert.Null can check that
			// an element is absent.
			return Node == null ? null : Node.InnerText;
		}

		[Fact]
		public void GetDBInfo_ReadsEachLevelFromTheDatabaseAndWritesRawXmlAndOutput()
		{
			XmlDocument Basic = Extract(false, false);
			Assert.Equal("decimal (10,2)", Value(Basic, "//Tables[TableName='Orders']/Columns[ColumnName='Total']/DataType"));
			Assert.Equal("varchar (50)", Value(Basic, "//Columns[ColumnName='CustomerName']/DataType"));
			Assert.Equal("10%", Value(Basic, "//SysFiles[SysFile='Sales_Data']/Growth"));
			Assert.Equal("51200 KB", Value(Basic, "//SysFiles[SysFile='Sales_Log']/MaxSize"));
			Assert.Equal("varchar (20)", Value(Basic, "//UserDataTypes[UserDataType='PhoneNumber']/DataTypeDefinition"));
			// dtproperties is left out because any table whose name starts with dt is filtered
			// away. The basic level writes no sizes and no indexes.
			Assert.Null(Value(Basic, "//Tables[TableName='dtproperties']"));
			Assert.Null(Value(Basic, "//Tables/Reserved"));
			Assert.Null(Value(Basic, "//Indexes"));

			XmlDocument Detailed = Extract(true, false);
			// Sizes are counted in 8 KB pages. 200 reserved pages give 1600 KB and 150 data pages
			// give 1200 KB. 180 used pages less 150 data pages give 240 KB of index, and 200
			// reserved less 180 used give 160 KB free.
			Assert.Equal("1600 KB 1200 KB 240 KB 160 KB", Value(Detailed, "//Tables[TableName='Orders']/Reserved") + " " + Value(Detailed, "//Tables[TableName='Orders']/DataSize")
				+ " " + Value(Detailed, "//Tables[TableName='Orders']/IndexSize") + " " + Value(Detailed, "//Tables[TableName='Orders']/FreeSpace"));
			Assert.Equal("clustered, unique, primary key located on PRIMARY", Value(Detailed, "//Tables[TableName='Orders']/Indexes[IndexName='PK_Orders']/IndexProperties"));
			Assert.Equal("CustomerID, OrderDate", Value(Detailed, "//Indexes[IndexName='IX_Orders_Customer']/IndexKeys"));
			// sp_helpindex sends no result set for a table without indexes, so AuditLog gets no
			// Indexes element.
			Assert.Null(Value(Detailed, "//Tables[TableName='AuditLog']/Indexes"));
			Assert.Equal("1000", Value(Detailed, "//Tables[TableName='Orders']/IdentityColumns/Seed"));
			Assert.Equal("RowGuid", Value(Detailed, "//Tables[TableName='Orders']/RowGUIDColumns/ColumnName"));
			Assert.Equal("([Total] >= 0)", Value(Detailed, "//Tables[TableName='Orders']/CheckConstraints/CheckClause"));
			Assert.Equal("Enabled", Value(Detailed, "//Tables[TableName='Orders']/ForeignKeys/Status"));
			Assert.Equal("NONE", Value(Detailed, "//Views[ViewName='vCustomerOrders']/CheckOption"));
			Assert.Null(Value(Detailed, "//Routines"));

			XmlDocument WithRoutines = Extract(true, true);
			// Routines are ordered by type and then by name, which puts the function first. Dates
			// are written as yyyy-MM-dd HH:mm:ss.
			Assert.Equal("fn_OrderTotal usp_GetOrders", Value(WithRoutines, "//Routines[1]/RoutineName") + " " + Value(WithRoutines, "//Routines[2]/RoutineName"));
			Assert.Equal("2026-03-12 16:45:10", Value(WithRoutines, "//Routines[RoutineName='usp_GetOrders']/LastDateUpdated"));
			Assert.Equal(2, WithRoutines.SelectNodes("//Routines").Count);
		}

		[Fact]
		public void GetDBInfo_RefusesAMissingConnectionStringOrStylesheetAndAnUnknownDatabase()
		{
			string Output = Path.Combine(Folder, "out.txt");
			Assert.Equal("SQL connection string parameter missing.", Assert.Throws<Exception>(() => SQLDBInfo.GetDBInfo(" ", "", XSLFile, Output, false, false)).Message);
			Assert.StartsWith("XSL File error: Missing XSL filename", Assert.Throws<Exception>(() => SQLDBInfo.GetDBInfo(StandIn.ConnectionString("Sales"), "", "", Output, false, false)).Message);
			string Missing = Path.Combine(Folder, "none.xsl");
			Assert.Equal("XSL File error: XSL file (" + Missing + ") not found.", Assert.Throws<Exception>(() => SQLDBInfo.GetDBInfo(StandIn.ConnectionString("Sales"), "", Missing, Output, false, false)).Message);
			// The server refuses an unknown catalog with error 4060 and closes the connection.
			// GetDBInfo puts its own prefix in front of the server's text.
			Assert.StartsWith("Unable to connect to DB. Cannot open database \"Nowhere\" requested by the login.", Assert.Throws<Exception>(() => SQLDBInfo.GetDBInfo(StandIn.ConnectionString("Nowhere"), "", XSLFile, Output, false, false)).Message);
			// None of the four refused calls may leave an output file behind.
			Assert.False(File.Exists(Output));
		}
	}
}
