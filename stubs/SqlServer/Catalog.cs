// Part of the SQL Server stand-in (see Server.cs): answers SQLDBInfo's catalog queries from a
// database file, which holds the catalog's facts (pages, flags, lengths) as SQL Server keeps them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	/// <summary>
	/// One database, read from a DataSet XML file with the tables File, Type, Table, Column, Check,
	/// ForeignKey, Index, View and Routine. Each known query is recognised by a piece of its text
	/// and its result computed the way that query computes it.
	/// </summary>
	public class Catalog
	{
		/// <summary>master.dbo.spt_values (number 1, type 'E').low: the page size in bytes.</summary>
		const int PageBytes = 8192;
		static readonly StringComparer Collation = StringComparer.InvariantCultureIgnoreCase;

		readonly DataSet Db = new DataSet();
		readonly string Name;

		public Catalog(string File, string Name)
		{
			Db.ReadXml(File);
			this.Name = Name;
		}

		public DataTable Answer(string Sql)
		{
			string Batch = Regex.Replace(Sql, @"\s+", " ").Trim();
			Match HelpIndex = Regex.Match(Batch, @"^EXEC sp_helpindex '((?:[^']|'')*)'$", RegexOptions.IgnoreCase);
			if (HelpIndex.Success) return Indexes(HelpIndex.Groups[1].Value.Replace("''", "'"));
			if (Batch.Contains("FROM sysfiles SF")) return SysFiles(Batch);
			if (Batch.Contains("FROM systypes UDT")) return UserDataTypes();
			if (Batch.Contains("master.dbo.spt_values")) return TableSizes();
			if (Batch.Contains("sysproperties.value as TableDescription FROM sysobjects")) return Result("TableName,TableDescription", Tables().Select(t => new object[] { Text(t, "Name"), Text(t, "Description") }));
			if (Batch.Contains("ORDER BY sysobjects.name, syscolumns.colorder")) return Columns();
			if (Batch.Contains("ident_seed(")) return Result("TableName,ColumnName,#Seed,#Increment,#NotForReplication", TableColumns().Where(c => Text(c, "IdentitySeed") != null).Select(c => new object[] { Text(c, "Table"), Text(c, "Name"), Number(c, "IdentitySeed"), Number(c, "IdentityIncrement"), Flag(c, "NotForReplication") ? 1 : 0 }));
			if (Batch.Contains("'IsRowGuidCol') = 1")) return Result("TableName,ColumnName", TableColumns().Where(c => Flag(c, "RowGuid")).Select(c => new object[] { Text(c, "Table"), Text(c, "Name") }));
			if (Batch.Contains("FROM Information_Schema.Check_Constraints CC")) return Result("TableName,ColumnName,ConstraintName,CheckClause", Rows("Check").Where(c => Text(c, "Column") != null && !System(Text(c, "Table"))).Select(c => new object[] { Text(c, "Table"), Text(c, "Column"), Text(c, "Name"), Text(c, "Clause") }).OrderBy(r => (string)r[0], Collation).ThenBy(r => (string)r[1], Collation));
			if (Batch.Contains("FROM sysforeignkeys ORDER BY")) return Result("TableName,ColumnName,ConstraintName,Status,ReferencedTableName,ReferencedColumnName", Rows("ForeignKey").Select(f => new object[] { Text(f, "Table"), Text(f, "Column"), Text(f, "Name"), Flag(f, "Disabled") ? "Disabled" : "Enabled", Text(f, "ReferencedTable"), Text(f, "ReferencedColumn") }).OrderBy(r => (string)r[0], Collation).ThenBy(r => (string)r[1], Collation).ThenBy(r => (string)r[2], Collation).ThenBy(r => (string)r[4], Collation));
			if (Batch.Contains("FROM Information_Schema.Views WHERE")) return Result("ViewName,ViewDefinition,CheckOption,IsUpdatable", Rows("View").Where(v => Text(v, "Name") != "syssegments" && Text(v, "Name") != "sysconstraints").Select(v => new object[] { Text(v, "Name"), Text(v, "Definition"), Flag(v, "CheckOption") ? "CASCADE" : "NONE", Flag(v, "Updatable") ? "YES" : "NO" }));
			if (Batch.Contains("FROM INFORMATION_SCHEMA.routines WHERE")) return Result("RoutineName,RoutineType,RoutineDefinition,DateCreated,LastDateUpdated", Rows("Routine").Where(r => !System(Text(r, "Name"))).OrderBy(r => Text(r, "Type"), Collation).ThenBy(r => Text(r, "Name"), Collation).Select(r => new object[] { Text(r, "Name"), Text(r, "Type"), Text(r, "Definition"), Style120(r, "Created"), Style120(r, "Altered") }));
			throw new ServerError(50000, "The SQL Server stand-in does not know this batch: " + Batch);
		}

		DataTable SysFiles(string Batch)
		{
			// CASE takes the type of its highest-precedence result: beside an int THEN -1, a limited
			// size's "... KB" text is converted to int, which fails as SQL Server's error 245 does.
			DataRow Limited = Rows("File").FirstOrDefault(f => Number(f, "MaxSize") != -1);
			if (Batch.Contains("WHEN -1 THEN -1 ") && Limited != null) throw new ServerError(245, "Conversion failed when converting the varchar value '" + Number(Limited, "MaxSize") * 8 + " KB' to data type int.");
			// A file outside any filegroup (the log) gets a NULL FileGroup, as the LEFT OUTER JOIN gives.
			return Result("SysFile,FileGroup,Size,MaxSize,Growth,FileName", Rows("File").Select(f => new object[] {
				Text(f, "Name").TrimEnd(), Text(f, "FileGroup"), Number(f, "Size") * 8 + " KB",
				Number(f, "MaxSize") == -1 ? "-1" : Number(f, "MaxSize") * 8 + " KB",
				Flag(f, "PercentGrowth") ? Number(f, "Growth") + "%" : Number(f, "Growth") * 8 + " KB",
				Text(f, "Path").TrimEnd() }));
		}

		DataTable UserDataTypes()
		{
			return Result("UserDataType,DataTypeDefinition,IsNullable,DataTypeDefault,DataTypeRule", Rows("Type").Select(t => new object[] {
				Text(t, "Name"), TypeName(Text(t, "BaseType"), t), Flag(t, "Nullable") ? "yes" : "no", Text(t, "Default"), Text(t, "Rule") }));
		}

		/// <summary>
		/// Reserved, data, index (used less data) and free (reserved less used) sizes, from 8 KB pages.
		/// </summary>
		DataTable TableSizes()
		{
			return Result("TableName,#RowCount,Reserved,DataSize,IndexSize,FreeSpace,TableDescription", Tables().Select(t => new object[] {
				Text(t, "Name"), Number(t, "Rows"), Kb(Number(t, "Reserved")), Kb(Number(t, "DataPages")),
				Kb(Number(t, "Used") - Number(t, "DataPages")), Kb(Number(t, "Reserved") - Number(t, "Used")), Text(t, "Description") }));
		}

		DataTable Columns()
		{
			return Result("TableName,ColumnName,DataType,IsNullable,ColumnDescription,ColumnDefault", TableColumns().Select(c => new object[] {
				Text(c, "Table"), Text(c, "Name"), TypeName(Text(c, "Type"), c), Flag(c, "Nullable") ? "yes" : "no", Text(c, "Description"), Text(c, "Default") }));
		}

		/// <summary>
		/// sp_helpindex: one row an index in name order, or no result set at all for a table without
		/// indexes.
		/// </summary>
		DataTable Indexes(string Table)
		{
			if (!Rows("Table").Any(t => Collation.Equals(Text(t, "Name"), Table)))
			{
				throw new ServerError(15009, "The object '" + Table + "' does not exist in database '" + Name + "' or is invalid for this operation.");
			}
			List<DataRow> Found = Rows("Index").Where(i => Collation.Equals(Text(i, "Table"), Table)).OrderBy(i => Text(i, "Name"), Collation).ToList();
			if (Found.Count == 0) return null;
			return Result("index_name,index_description,index_keys", Found.Select(i => new object[] {
				Text(i, "Name"),
				(Flag(i, "Clustered") ? "clustered" : "nonclustered") + (Flag(i, "Unique") ? ", unique" : "") + (Flag(i, "PrimaryKey") ? ", primary key" : "") + " located on " + Text(i, "FileGroup"),
				string.Join(", ", Text(i, "Keys").Split(',').Select(k => k.Trim())) }));
		}

		/// <summary>User tables in name order, less those whose names start with "dt".</summary>
		IEnumerable<DataRow> Tables()
		{
			return Rows("Table").Where(t => !System(Text(t, "Name"))).OrderBy(t => Text(t, "Name"), Collation);
		}

		/// <summary>The columns of Tables(), table by table, each table's in column order.</summary>
		IEnumerable<DataRow> TableColumns()
		{
			return Tables().SelectMany(t => Rows("Column").Where(c => Text(c, "Table") == Text(t, "Name")));
		}

		static bool System(string Name) { return Name.StartsWith("dt", StringComparison.OrdinalIgnoreCase); }

		/// <summary>"decimal (p,s)", "&lt;type&gt; (length)" for char and var types, else the name.</summary>
		static string TypeName(string Type, DataRow Row)
		{
			if (Collation.Equals(Type, "decimal")) return "decimal (" + Number(Row, "Prec") + "," + Number(Row, "Scale") + ")";
			if (Type.EndsWith("char", StringComparison.OrdinalIgnoreCase) || Type.StartsWith("var", StringComparison.OrdinalIgnoreCase)) return Type + " (" + Number(Row, "Length") + ")";
			return Type;
		}

		static string Kb(int Pages) { return Math.Round(Pages * (double)PageBytes / 1024, MidpointRounding.AwayFromZero) + " KB"; }

		static string Style120(DataRow Row, string Column)
		{
			return DateTime.Parse(Text(Row, Column), CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		IEnumerable<DataRow> Rows(string Table)
		{
			return Db.Tables.Contains(Table) ? Db.Tables[Table].Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();
		}

		static string Text(DataRow Row, string Column)
		{
			return Row.Table.Columns.Contains(Column) && Row[Column] != DBNull.Value ? (string)Row[Column] : null;
		}

		static int Number(DataRow Row, string Column) { return int.Parse(Text(Row, Column), CultureInfo.InvariantCulture); }

		static bool Flag(DataRow Row, string Column) { return Text(Row, Column) == "1"; }

		/// <summary>A result set; a column name that starts with '#' is an int column.</summary>
		static DataTable Result(string Columns, IEnumerable<object[]> Rows)
		{
			DataTable Table = new DataTable();
			foreach (string Column in Columns.Split(','))
			{
				if (Column.StartsWith("#")) Table.Columns.Add(Column.Substring(1), typeof(int));
				else Table.Columns.Add(Column, typeof(string));
			}
			foreach (object[] Row in Rows) Table.Rows.Add(Row.Select(v => v ?? DBNull.Value).ToArray());
			return Table;
		}
	}
}
