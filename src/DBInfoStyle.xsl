<?xml version="1.0" encoding="utf-8"?>
<!-- The built-in stylesheet: turns the DataSet XML that SQLDBInfo.GetDBInfo builds into one HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">

	<xsl:template match="/SQLDBInfo">
		<html>
			<head><title>Database <xsl:value-of select="MainInfo/DBName"/></title></head>
			<body>
				<h1>Database <xsl:value-of select="MainInfo/DBName"/></h1>
				<p><xsl:value-of select="MainInfo/Notes"/></p>

				<xsl:if test="SysFiles">
					<h2>Files</h2>
					<table border="1" cellpadding="3">
						<tr><th>File</th><th>File Group</th><th>Size</th><th>Max Size</th><th>Growth</th><th>File Name</th></tr>
						<xsl:for-each select="SysFiles">
							<tr><td><xsl:value-of select="SysFile"/></td><td><xsl:value-of select="FileGroup"/></td><td><xsl:value-of select="Size"/></td><td><xsl:value-of select="MaxSize"/></td><td><xsl:value-of select="Growth"/></td><td><xsl:value-of select="FileName"/></td></tr>
						</xsl:for-each>
					</table>
				</xsl:if>

				<xsl:if test="UserDataTypes">
					<h2>User Data Types</h2>
					<table border="1" cellpadding="3">
						<tr><th>Data Type</th><th>Definition</th><th>Nullable</th><th>Default</th><th>Rule</th></tr>
						<xsl:for-each select="UserDataTypes">
							<tr><td><xsl:value-of select="UserDataType"/></td><td><xsl:value-of select="DataTypeDefinition"/></td><td><xsl:value-of select="IsNullable"/></td><td><xsl:value-of select="DataTypeDefault"/></td><td><xsl:value-of select="DataTypeRule"/></td></tr>
						</xsl:for-each>
					</table>
				</xsl:if>

				<xsl:if test="Tables">
					<h2>Tables</h2>
					<xsl:apply-templates select="Tables"/>
				</xsl:if>

				<xsl:if test="Views">
					<h2>Views</h2>
					<table border="1" cellpadding="3">
						<tr><th>View</th><th>Check Option</th><th>Updatable</th><th>Definition</th></tr>
						<xsl:for-each select="Views">
							<tr><td><xsl:value-of select="ViewName"/></td><td><xsl:value-of select="CheckOption"/></td><td><xsl:value-of select="IsUpdatable"/></td><td><pre><xsl:value-of select="ViewDefinition"/></pre></td></tr>
						</xsl:for-each>
					</table>
				</xsl:if>

				<xsl:if test="Routines">
					<h2>Routines</h2>
					<table border="1" cellpadding="3">
						<tr><th>Routine</th><th>Type</th><th>Created</th><th>Last Updated</th><th>Definition</th></tr>
						<xsl:for-each select="Routines">
							<tr><td><xsl:value-of select="RoutineName"/></td><td><xsl:value-of select="RoutineType"/></td><td><xsl:value-of select="DateCreated"/></td><td><xsl:value-of select="LastDateUpdated"/></td><td><pre><xsl:value-of select="RoutineDefinition"/></pre></td></tr>
						</xsl:for-each>
					</table>
				</xsl:if>
			</body>
		</html>
	</xsl:template>

	<!-- One table with its own sections; sizes come only with the detailed info. -->
	<xsl:template match="Tables">
		<h3><xsl:value-of select="TableName"/></h3>
		<p><xsl:value-of select="TableDescription"/></p>
		<xsl:if test="RowCount">
			<p>Rows: <xsl:value-of select="RowCount"/>; Reserved: <xsl:value-of select="Reserved"/>; Data: <xsl:value-of select="DataSize"/>; Indexes: <xsl:value-of select="IndexSize"/>; Free: <xsl:value-of select="FreeSpace"/></p>
		</xsl:if>

		<xsl:if test="Columns">
			<h4>Columns</h4>
			<table border="1" cellpadding="3">
				<tr><th>Column</th><th>Data Type</th><th>Nullable</th><th>Default</th><th>Description</th></tr>
				<xsl:for-each select="Columns">
					<tr><td><xsl:value-of select="ColumnName"/></td><td><xsl:value-of select="DataType"/></td><td><xsl:value-of select="IsNullable"/></td><td><xsl:value-of select="ColumnDefault"/></td><td><xsl:value-of select="ColumnDescription"/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>

		<xsl:if test="IdentityColumns">
			<h4>Identity Columns</h4>
			<table border="1" cellpadding="3">
				<tr><th>Column</th><th>Seed</th><th>Increment</th><th>Not For Replication</th></tr>
				<xsl:for-each select="IdentityColumns">
					<tr><td><xsl:value-of select="ColumnName"/></td><td><xsl:value-of select="Seed"/></td><td><xsl:value-of select="Increment"/></td><td><xsl:value-of select="NotForReplication"/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>

		<xsl:if test="RowGUIDColumns">
			<h4>Row GUID Columns</h4>
			<table border="1" cellpadding="3">
				<tr><th>Column</th></tr>
				<xsl:for-each select="RowGUIDColumns">
					<tr><td><xsl:value-of select="ColumnName"/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>

		<xsl:if test="CheckConstraints">
			<h4>Check Constraints</h4>
			<table border="1" cellpadding="3">
				<tr><th>Constraint</th><th>Column</th><th>Check Clause</th></tr>
				<xsl:for-each select="CheckConstraints">
					<tr><td><xsl:value-of select="ConstraintName"/></td><td><xsl:value-of select="ColumnName"/></td><td><xsl:value-of select="CheckClause"/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>

		<xsl:if test="ForeignKeys">
			<h4>Foreign Keys</h4>
			<table border="1" cellpadding="3">
				<tr><th>Constraint</th><th>Column</th><th>References</th><th>Status</th></tr>
				<xsl:for-each select="ForeignKeys">
					<tr><td><xsl:value-of select="ConstraintName"/></td><td><xsl:value-of select="ColumnName"/></td><td><xsl:value-of select="ReferencedTableName"/>.<xsl:value-of select="ReferencedColumnName"/></td><td><xsl:value-of select="Status"/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>

		<xsl:if test="Indexes">
			<h4>Indexes</h4>
			<table border="1" cellpadding="3">
				<tr><th>Index</th><th>Properties</th><th>Keys</th></tr>
				<xsl:for-each select="Indexes">
					<tr><td><xsl:value-of select="IndexName"/></td><td><xsl:value-of select="IndexProperties"/></td><td><xsl:value-of select="IndexKeys"/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>
	</xsl:template>

</xsl:stylesheet>
