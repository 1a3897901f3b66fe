/*
 * Reads schema metadata from a SQL Server database's system tables and views and turns it into a
 * report by running it through an XSL stylesheet. GetDBInfo checks its arguments and then calls
 * ReadDBInfo. ReadDBInfo opens one connection and fills a DataSet with one table per query,
 * reusing a single SqlDataAdapter by swapping its command text. It then links the table-level
 * results to each table by TableName. GetDBInfo optionally saves that DataSet as raw XML, wraps it
 * as an XML document and writes the transformed output. Tools.GetTokenValue supplies the database
 * name from the connection string.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace BELSATEC.Tools.SQLDBInfo
{
	//=============================  S u b s   &   F u n c t i o n s  ==================================

	public class SQLDBInfo
	{
		/// <summary>
		/// sysfiles sizes count 8 KB pages, so a size of 128 shows as "1024 KB". A MaxSize of -1 is
		/// passed through as the text '-1'. When status bit 0x100000 is set, growth is shown as a
		/// percentage instead of a page count.
		/// </summary>
		const string SysFilesStr = " SELECT RTRIM(SF.name) AS SysFile, SFG.groupname AS FileGroup, LTRIM(STR(SF.size * 8) + ' KB') AS Size,  CASE SF.maxsize WHEN -1 THEN '-1' ELSE LTRIM(STR(SF.maxsize * 8) + ' KB') END AS MaxSize,   CASE (SF.status & 0x100000) WHEN 0 THEN LTRIM(STR(SF.growth * 8) + ' KB')   ELSE LTRIM(STR(SF.growth) + '%') END AS Growth, RTRIM(SF.filename) AS FileName   FROM sysfiles SF LEFT OUTER JOIN sysfilegroups SFG ON SF.groupid = SFG.groupid ";

		// Tables
		const string TableBasicInfoSQLStr = "SELECT sysobjects.name AS TableName, sysproperties.value as TableDescription FROM sysobjects LEFT OUTER JOIN sysproperties ON sysobjects.id = sysproperties.id AND sysproperties.type = 3 WHERE sysobjects.xtype = 'U' AND LEFT(sysobjects.name,2) <> 'dt' ORDER BY sysobjects.name";
		/// <summary>
		/// Groups sysindexes rows per user table: RowCount is the largest rows value, r sums
		/// reserved, i sums used, and TableSize adds the data pages of indid &lt; 2 to the used
		/// pages of indid 255. Index size is i - TableSize and free space is r - i; for example
		/// r=10, i=8, TableSize=5 gives 3 units of index and 2 free. Each figure is multiplied by
		/// MST.low from master.dbo.spt_values and divided by 1024 to print KB.
		/// </summary>
		const string TableInfoSQLStr = " SELECT TableName, [RowCount], Reserved = LTRIM(STR(r * MST.low / 1024.,15,0) + ' KB'),  DataSize = LTRIM(STR(TableSize * MST.low / 1024.,15,0) + ' KB'),  IndexSize = LTRIM(STR((i - TableSize) * MST.low / 1024.,15,0) + ' KB'),   FreeSpace = LTRIM(STR((r - i) * MST.low / 1024.,15,0) + ' KB'), sysproperties.value AS TableDescription   FROM (SELECT sysobjects.id, OBJECT_NAME(sysobjects.id) AS TableName,   MAX(sysindexes.rows) AS [RowCount], r = SUM(sysindexes.reserved), i = SUM(sysindexes.used),   TableSize = (SELECT SUM(si.dpages) FROM sysindexes si WHERE si.indid < 2 AND si.id = sysobjects.id) +   (SELECT COALESCE(SUM(used), 0) FROM sysindexes si WHERE si.indid = 255 AND si.id = sysobjects.id)   FROM sysobjects INNER JOIN sysindexes ON (sysobjects.id = sysindexes.id) AND (sysobjects.xtype = 'U')   AND LEFT(sysobjects.name,2) <> 'dt' GROUP BY sysobjects.id) TableInfo   INNER JOIN master.dbo.spt_values MST ON (number = 1) AND (type = 'E')  LEFT OUTER JOIN sysproperties ON (TableInfo.id = sysproperties.id) AND (sysproperties.type = 3)  ORDER BY TableInfo.TableName ";

		// Columns
		const string ColumnInfoSQLStr = "SELECT sysobjects.name AS TableName, syscolumns.name AS ColumnName,  CASE WHEN systypes.name = 'decimal' THEN 'decimal (' + LTRIM(STR(syscolumns.prec)) + ',' + LTRIM(STR(syscolumns.scale)) + ')'  WHEN RIGHT(systypes.name,4) = 'char' OR LEFT(systypes.name,3) = 'var' THEN systypes.name + ' (' + LTRIM(STR(syscolumns.length)) + ')'  ELSE systypes.name END AS DataType,  CASE syscolumns.isnullable WHEN 1 THEN 'yes' ELSE 'no' END AS IsNullable,  sysproperties.[value] AS ColumnDescription, syscomments.text as ColumnDefault FROM sysobjects INNER JOIN syscolumns ON sysobjects.id = syscolumns.id AND sysobjects.xtype = 'U'  INNER JOIN systypes ON syscolumns.xusertype = systypes.xusertype AND syscolumns.xtype = systypes.xtype  LEFT OUTER JOIN sysproperties ON syscolumns.id = sysproperties.id AND sysproperties.smallid = syscolumns.colid  LEFT OUTER JOIN syscomments ON syscolumns.cdefault = syscomments.id  WHERE LEFT(sysobjects.name,2) <> 'dt'  ORDER BY sysobjects.name, syscolumns.colorder ";
		/// <summary>
		/// colstat &amp; 1 picks identity columns; seed and increment are looked up by table name,
		/// so each row carries its table's identity settings.
		/// </summary>
		const string IdentityColumnSQLStr = "SELECT sysobjects.name As TableName, syscolumns.name As ColumnName,  ident_seed(sysobjects.name) AS Seed, ident_incr(sysobjects.name) AS Increment,  ColumnProperty(sysobjects.id, syscolumns.name, 'IsIDNotForRepl') AS 'NotForReplication'  FROM sysobjects INNER JOIN syscolumns ON sysobjects.id = syscolumns.id AND sysobjects.xtype = 'U'  AND LEFT(sysobjects.name,2) <> 'dt' AND syscolumns.colstat & 1 = 1  ORDER BY sysobjects.name ";
		/// <summary>
		/// Keeps only columns whose IsRowGuidCol property is 1, at most as many rows as tables that
		/// define one.
		/// </summary>
		const string RowGUIDColumnSQLStr = "SELECT sysobjects.name As TableName, syscolumns.name As ColumnName  FROM sysobjects INNER JOIN syscolumns ON sysobjects.id = syscolumns.id AND sysobjects.xtype = 'U'  AND LEFT(sysobjects.name,2) <> 'dt' AND syscolumns.number = 0  AND ColumnProperty(sysobjects.id, syscolumns.name, 'IsRowGuidCol') = 1  ORDER BY sysobjects.name ";

		/// <summary>
		/// A constraint that uses several columns yields one row per column, because the join is on
		/// constraint name through the column usage view.
		/// </summary>
		const string CheckConstraintsSQLStr = " SELECT CCU.table_name AS TableName, CCU.Column_Name AS ColumnName,  CC.Constraint_Name AS ConstraintName, CC.Check_Clause AS CheckClause  FROM Information_Schema.Check_Constraints CC  INNER JOIN Information_Schema.Constraint_Column_Usage CCU ON CC.Constraint_Name = CCU.Constraint_Name  AND LEFT(CCU.table_name,2) <> 'dt'  ORDER BY TableName, ColumnName ";
		/// <summary>
		/// One row per foreign key column pair, with Status spelled out as 'Enabled' or 'Disabled'
		/// from the CNSTISDISABLED property.
		/// </summary>
		const string ForeignKeysSQLStr = " SELECT Object_Name(fkeyid) AS TableName, Col_Name(fkeyid, fkey) AS ColumnName,  Object_Name(constid) AS ConstraintName,  (CASE WHEN ObjectProperty(constid, 'CNSTISDISABLED') = 0 THEN 'Enabled' ELSE 'Disabled' END) AS Status,  Object_Name(rkeyid) AS ReferencedTableName, Col_Name(rkeyid, rkey) AS ReferencedColumnName  FROM sysforeignkeys ORDER BY TableName, ColumnName, ConstraintName, ReferencedTableName ";
		/// <summary>
		/// Style 120 formats both dates as yyyy-mm-dd hh:mi:ss, so they sort as text; rows come
		/// grouped by routine type, then by name.
		/// </summary>
		const string RoutinesSQLStr = " SELECT ROUTINE_NAME AS RoutineName, ROUTINE_TYPE AS RoutineType,  ROUTINE_DEFINITION AS RoutineDefinition, CONVERT(varchar(40), CREATED, 120) AS DateCreated,  CONVERT(varchar(40),LAST_ALTERED, 120) AS LastDateUpdated  FROM INFORMATION_SCHEMA.routines WHERE LEFT(ROUTINE_NAME,2) <> 'dt' ORDER BY ROUTINE_TYPE, ROUTINE_NAME ";
		const string ViewsSQLStr = " SELECT TABLE_NAME AS ViewName, VIEW_DEFINITION AS ViewDefinition,  CHECK_OPTION AS CheckOption, IS_UPDATABLE AS IsUpdatable  FROM Information_Schema.Views WHERE TABLE_NAME <> 'syssegments' AND TABLE_NAME <> 'sysconstraints' ";

		/// <summary>
		/// Self-joins systypes: a user type, whose xtype differs from its xusertype, is paired with
		/// every base type of the same xtype but a different name. decimal shows precision and
		/// scale, char and var types show length. The default comes from Information_Schema.Domains
		/// and the rule text from syscomments.
		/// </summary>
		const string UDTSQLStr = " SELECT UDT.name AS UserDataType, CASE WHEN BASE.name = 'decimal' THEN 'decimal (' + LTRIM(STR(UDT.prec)) + ',' + LTRIM(STR(UDT.scale)) + ')'  WHEN RIGHT(BASE.name,4) = 'char' OR LEFT(BASE.name,3) = 'var' THEN BASE.name + ' (' + LTRIM(STR(UDT.length)) + ')' ELSE BASE.name END AS DataTypeDefinition,  CASE UDT.allownulls WHEN 1 THEN 'yes' ELSE 'no' END AS IsNullable, DOM.DOMAIN_Default AS DataTypeDefault, COM.text AS DataTypeRule  FROM systypes UDT INNER JOIN systypes BASE ON UDT.xtype = BASE.xtype AND UDT.name <> BASE.name AND UDT.xtype <> UDT.xusertype AND UDT.xusertype = UDT.usertype  LEFT OUTER JOIN Information_Schema.Domains DOM ON DOM.DOMAIN_NAME = UDT.name  LEFT OUTER JOIN syscomments COM ON COM.id = UDT.domain ";

		/// <summary>
		/// The connection string is checked first, then the stylesheet, so no database work starts
		/// while the XSL file is missing. A null argument throws NullReferenceException from Trim
		/// rather than one of these messages.
		/// </summary>
		public static void GetDBInfo ( string SQLConnStr, string RawXMLFilename, string XSLFilename, string OutputFilename, bool IncludeDetails, bool IncludeCodes )
		{
			if ( SQLConnStr.Trim().Length == 0 ) { throw new System.Exception("SQL connection string parameter missing."); }

			try 
			{
				// Both stylesheet errors are caught just below and rethrown with the prefix "XSL
				// File error: ".
				if ( XSLFilename.Trim().Length == 0 ) { throw new System.ArgumentException("Missing XSL filename","XSLFilename"); }
				if ( !File.Exists(XSLFilename) ) { throw new System.Exception("XSL file (" + XSLFilename + ") not found."); }
			}
			catch (Exception e)
			{
				throw new System.Exception("XSL File error: " + e.Message);
			}
			
			try
			{
				// Activity logging is always off from here.
				DataSet dsDBInfo = ReadDBInfo(SQLConnStr,IncludeDetails,IncludeCodes,false);
			
				// The raw XML is written before the transform, so it exists even when the
				// stylesheet later fails; a blank name skips it.
				if ( RawXMLFilename.Trim().Length > 0 ) { dsDBInfo.WriteXml(RawXMLFilename); }

				// The XmlDataDocument exposes the DataSet as XML, so relations marked Nested
				// appear as child elements under each table element.
				XmlDataDocument xmlDBInfo = new XmlDataDocument(dsDBInfo);
				XslTransform Transform = new XslTransform();
				Transform.Load(XSLFilename);
				// Closing the writer in finally releases the output file even when the transform
				// throws.
				XmlTextWriter TFWriter = new XmlTextWriter(OutputFilename,Encoding.UTF8);
				try { Transform.Transform(xmlDBInfo,null,TFWriter,null); }
				finally { TFWriter.Close(); }
			}
			catch (Exception e)
			{
				// Keeps the message and puts the caught exception inside as the inner one.
				throw new System.Exception( e.Message, e); 
			}
		}

		/// <summary>
		/// Returns a filled DataSet and closes the connection in every case. MainInfo, SysFiles,
		/// UserDataTypes, Tables and Columns are always present. IncludeDetails adds identity, row
		/// GUID, check, foreign key, index and view tables plus their relations. IncludeCodes adds
		/// Routines.
		/// </summary>
		private static DataSet ReadDBInfo(string SQLConnStr, bool IncludeDetails, bool IncludeCodes, bool LogActivities )
		{
			SqlConnection DBConn = new SqlConnection(SQLConnStr);

			try			{ DBConn.Open(); }	
			catch (Exception e)
			{
				// Open failures are rethrown with the connection string appended to the message.
				throw new System.Exception("Unable to connect to DB. " + e.Message + " Connection string used: '" + SQLConnStr + "'.");
			}
			
			// The DataSet name becomes the root element of the written XML.
			DataSet dsDBInfo = new DataSet("SQLDBInfo");
			
			try
			{
				DataTable dtMainInfo = dsDBInfo.Tables.Add("MainInfo"); 
				dtMainInfo.Columns.Add( new DataColumn("DBName",System.Type.GetType("System.String")));
				dtMainInfo.Columns.Add( new DataColumn("Notes",System.Type.GetType("System.String")));

				DataRow dr = dtMainInfo.NewRow();

				// DBName is empty when the connection string has no Initial Catalog entry; Notes
				// records the local date and time of the run.
				dr.ItemArray = new Object[] { Tools.GetTokenValue(SQLConnStr, "Initial Catalog"), "Database Info generated by SQLDBInfo on " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() } ;
				dtMainInfo.Rows.Add(dr); 

				// Each Fill below creates a table named by its second argument, using this adapter
				// and the already open connection.
				SqlDataAdapter DAInfo = new SqlDataAdapter(SysFilesStr, DBConn);
				DAInfo.Fill(dsDBInfo,"SysFiles");
				
				DAInfo.SelectCommand.CommandText = UDTSQLStr;   DAInfo.Fill(dsDBInfo,"UserDataTypes");
				// Both queries return TableName and TableDescription, which the relations and
				// index loop rely on; the detailed one adds row counts and sizes.
				DAInfo.SelectCommand.CommandText = (IncludeDetails? TableInfoSQLStr : TableBasicInfoSQLStr);   DAInfo.Fill(dsDBInfo,"Tables");
				DAInfo.SelectCommand.CommandText = ColumnInfoSQLStr;   DAInfo.Fill(dsDBInfo,"Columns");
			
				if ( IncludeDetails ) 
				{
					DAInfo.SelectCommand.CommandText = IdentityColumnSQLStr;   DAInfo.Fill(dsDBInfo,"IdentityColumns");
					DAInfo.SelectCommand.CommandText = RowGUIDColumnSQLStr;   DAInfo.Fill(dsDBInfo,"RowGUIDColumns");
					DAInfo.SelectCommand.CommandText = CheckConstraintsSQLStr;   DAInfo.Fill(dsDBInfo,"CheckConstraints");
					DAInfo.SelectCommand.CommandText = ForeignKeysSQLStr;   DAInfo.Fill(dsDBInfo,"ForeignKeys");

					// Special process to get indexes
					DataTable dtIndexes = new DataTable("Indexes");
					dtIndexes.Columns.Add( new DataColumn("TableName",System.Type.GetType("System.String")));
					dtIndexes.Columns.Add( new DataColumn("IndexName",System.Type.GetType("System.String")));
					dtIndexes.Columns.Add( new DataColumn("IndexProperties",System.Type.GetType("System.String")));
					dtIndexes.Columns.Add( new DataColumn("IndexKeys",System.Type.GetType("System.String")));

					// Each table's sp_helpindex result goes into its own temporary table, named
					// "Index_" plus the table name, so the results never mix.
					DataSet dsTemp = new DataSet("TempInfo");
					foreach (DataRow TableRow in dsDBInfo.Tables["Tables"].Rows)
					{
						string TableName = TableRow["TableName"].ToString();
						// Quotes are doubled so a name such as O'Brien becomes 'O''Brien' inside
						// the literal.
						string SQLStr = "EXEC sp_helpindex '" + TableName.Replace("'", "''") + "'";
						string TempTableName = "Index_" + TableName;
						DAInfo.SelectCommand.CommandText = SQLStr;
						DAInfo.Fill(dsTemp,TempTableName);

						// Covers the case where Fill created no table for this name.
						if (dsTemp.Tables.Contains(TempTableName)) 
						{
							foreach (DataRow IndexRow in dsTemp.Tables[TempTableName].Rows)
							{
								string IndexName = IndexRow["index_name"].ToString();
								string IndexProperties = IndexRow["index_description"].ToString();
								string IndexKeys = IndexRow["index_keys"].ToString();

								DataRow newrow = dtIndexes.NewRow();
								// Flattens the per-table results into one Indexes table keyed by
								// TableName so it can be related to Tables later.
								newrow.ItemArray = new Object[] { TableName, IndexName, IndexProperties, IndexKeys } ;
								dtIndexes.Rows.Add(newrow); 
							}
						}
					}

					// Added only after the loop, so an error mid-loop leaves no partial Indexes
					// table in the result.
					dsDBInfo.Tables.Add(dtIndexes);
					dsTemp.Dispose();

					DAInfo.SelectCommand.CommandText = ViewsSQLStr;   DAInfo.Fill(dsDBInfo,"Views");
				}

				if ( IncludeCodes ) 
				{
					DAInfo.SelectCommand.CommandText = RoutinesSQLStr;   DAInfo.Fill(dsDBInfo,"Routines");
				}
			
				// All queries are done, so the connection is closed before the relations are
				// built; the finally block closes it again.
				DBConn.Close();

				// Now relationships
				dsDBInfo.Relations.Add("TablesColumns",dsDBInfo.Tables["Tables"].Columns["TableName"],dsDBInfo.Tables["Columns"].Columns["TableName"]).Nested = true;

				// Each relation has its own try, so one that cannot be added is skipped and the
				// others are still created.
				if ( IncludeDetails == true ) 
				{
					try	{ dsDBInfo.Relations.Add("TablesIdentityColumns",dsDBInfo.Tables["Tables"].Columns["TableName"],dsDBInfo.Tables["IdentityColumns"].Columns["TableName"]).Nested = true; } catch (Exception) { }
					try	{ dsDBInfo.Relations.Add("TablesRowGUIDColumns",dsDBInfo.Tables["Tables"].Columns["TableName"],dsDBInfo.Tables["RowGUIDColumns"].Columns["TableName"]).Nested = true; } catch (Exception) { }
					try { dsDBInfo.Relations.Add("TablesCheckConstraints",dsDBInfo.Tables["Tables"].Columns["TableName"],dsDBInfo.Tables["CheckConstraints"].Columns["TableName"]).Nested = true; } catch (Exception) { }
					try { dsDBInfo.Relations.Add("TablesForeignKeys",dsDBInfo.Tables["Tables"].Columns["TableName"],dsDBInfo.Tables["ForeignKeys"].Columns["TableName"]).Nested = true; } catch (Exception) { }
					try { dsDBInfo.Relations.Add("TablesIndexes",dsDBInfo.Tables["Tables"].Columns["TableName"],dsDBInfo.Tables["Indexes"].Columns["TableName"]).Nested = true; } catch (Exception) { }
				}
			}
			catch (Exception e)
			{
				// The message is passed on, with the original exception as the inner one.
				throw new System.Exception(e.Message, e); 
			}
			finally { DBConn.Close(); }

			return dsDBInfo;
		}
	}

	/// <summary>
	/// Static helpers for writing text files and reading entries out of a connection string.
	/// </summary>
	public class Tools
	{
		/// <summary>
		/// StreamWriter overwrites any existing file of that name.
		/// </summary>
		public static void WriteFile ( string Filename, string Data )
		{
			StreamWriter objFile = new StreamWriter(Filename);
			objFile.Write(Data);
			objFile.Close();
		}
		/// <summary>
		/// Returns the text after "TokenName=" up to the next ';' or the end of the string. For
		/// example, "Server=x;Initial Catalog=Sales" gives "Sales". The match ignores case but is
		/// space-sensitive.
		/// </summary>
		public static string GetTokenValue ( string SourceStr, string TokenName )
		{
			string  Result = "";

			try
			{
				string Temp = TokenName + "=";
				// Finds the first case-insensitive match of the name followed directly by '='.
				int iFrom = SourceStr.IndexOf(Temp, StringComparison.OrdinalIgnoreCase);
				// A missing entry gives an empty value.
				if ( iFrom < 0 ) { return Result; }
				iFrom += Temp.Length;
				int iTo = SourceStr.IndexOf(";",iFrom);
				// The last entry, without a trailing ';', runs to the end of the string.
				if ( iTo < 0 ) { iTo = SourceStr.Length; }

				// The value is not trimmed, so "Initial Catalog= Sales" gives " Sales".
				Result = SourceStr.Substring(iFrom,iTo - iFrom);
			}
			catch (Exception e) { throw new Exception ("Error on GetTokenValue. " + e.Message); }  


			return Result;
		}
	}
}
