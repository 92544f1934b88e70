namespace ZALLAFEN.PrivacyFence.Models
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Text;
	using System.IO;
	using System.Data;
	using System.Linq;
	using System.Data.SQLite;
	using System.Security.Principal;
	using System.ComponentModel;

    /// <summary>
    /// This class provides access to a SQLite database.
    /// </summary>
	public class SQLiteBase : IDisposable
	{
        #region Instance Variable Declerations...
        /// <summary>
        /// Held for the whole life of the object; every helper below runs on this single
        /// connection, so Open must be called before any other member.
        /// </summary>
        protected SQLiteConnection _connection;



        private string _databaseFilename = "";


		#endregion

		#region Database Connection Management...

        private void LogDebugMessage(string message)
        {
        }
		
		public virtual void Open(string filename)
		{
			_databaseFilename = filename;

            LogDebugMessage("Opening database");

            // create directory if required...
            var pathname = Path.GetDirectoryName(filename);
            // An empty directory part means a bare file name in the working directory, which needs
            // no folder to be created.
            if (!String.IsNullOrEmpty(pathname) && !Directory.Exists(pathname))
                Directory.CreateDirectory(pathname);

            // Create a connection string..
            var builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = filename;
            // SQLite leaves foreign key checks off per connection unless asked, so the REFERENCES
            // clauses written by AddTableColumn are only enforced through this setting.
            builder.ForeignKeys = true;
            builder.SyncMode = SynchronizationModes.Full;
            // The rollback journal is kept in memory rather than in a file beside the database, so
            // no journal file is written next to the database.
            builder.JournalMode = SQLiteJournalModeEnum.Memory;
            builder.UseUTF16Encoding = false;
            // Assigned before Open is attempted, so if opening throws, IsOpen still reports false
            // and Close can still reach the connection.
            _connection = new SQLiteConnection(builder.ConnectionString);

            // A failure here throws out of Open; the check below only logs and never throws.
            _connection.Open();
			
			if(!IsOpen())
                LogDebugMessage("Open database failed");
		}
		
		public void Dispose()
		{
			// Close does not check for null, so disposing an object whose Open was never called
			// throws NullReferenceException.
			Close();
		}
		
		public void Close()
		{
            LogDebugMessage("Closing database");

            _connection.Close();
		}
		
		public bool IsOpen()
		{
			if(_connection != null && _connection.State == System.Data.ConnectionState.Open)
				return true;
			
			return false;
        }
        #endregion

        #region Helper Methods For Accessing The SQLite Database
        /// <summary>
        /// This method can be used to automatically verify and update the database
        /// table structure of the specified database.
        /// </summary>
        /// <param name="tables">The tables as they SHOULD be in the database.</param>
        public void VerifyDatabaseStructure(TableInfo[] tables)
        {
            // Checked up front so a closed connection fails here, before any table is looked at.
            if (!IsOpen())
                throw new InvalidOperationException("The database must be opened before the structure can be verified");

            // iterate over the tables and make sure the database looks the way its supposed to
            foreach (var tableInfo in tables)
            {
                // Order matters: the table must exist before its columns can be added with ALTER
                // TABLE, and existing tables and columns are left untouched, so running this on
                // every open is repeatable.
                this.LogDebugMessage(string.Format(" - Verify Database Table {0}", tableInfo.Name));

                // create the table if it doesn't exist..
                CreateTable(tableInfo.Name, false);

                // verify each column...
                foreach (var col in tableInfo.Columns)
                    AddTableColumn(tableInfo.Name, col);
            }
        }

        /// <summary>
        /// This method creates a command that can be used with the database.
        /// 
        /// YOU MUST DISPOSE OF THIS COMMAND!
        /// </summary>
        /// <returns></returns>
        public SQLiteCommand CreateCommand()
        {
            // Every query helper goes through this method, so this is the single place that
            // rejects use of a closed database.
            if (!IsOpen())
                throw new InvalidOperationException("The database must be opened before a command can be created");

            return _connection.CreateCommand();
        }

        /// <summary>
        /// This method creates a table in the database. It will return 'TRUE' if the
        /// table was created, or 'FALSE' if the table already existed.
        /// </summary>
        /// <param name="tableName">The name of the table to create.</param>
        /// <param name="dropIfExists">If the table exists, it will be deleted first.</param>
        /// <returns></returns>
        public bool CreateTable(string tableName, bool dropIfExists)
        {
            // if we should drop it if it exists, do it first..
            if (dropIfExists)
            {
                using (var cmd = CreateCommand())
                {
                    cmd.CommandText = String.Format("DROP TABLE IF EXISTS {0}", QuoteIdentifier(tableName));
                    ExecuteNonQuery(cmd);
                }
            }

            if (!TableExists(tableName))
            {
                // Goes straight to the connection, so it skips the open check that CreateCommand
                // makes; TableExists has already made that check just above.
                using (var cmd = this._connection.CreateCommand())
                {
                    // Every new table starts with an autoincrementing Id column, so an Id entry in
                    // ColumnInfo is found by ColumnExists and skipped.
                    cmd.CommandText = String.Format("CREATE TABLE {0} (Id INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE)", QuoteIdentifier(tableName));
                    ExecuteNonQuery(cmd);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// This method drops (deletes) the specified table from the database.
        /// </summary>
        /// <param name="tableName">The name of the table to drop.</param>
        public void DropTable(string tableName)
        {
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = String.Format("DROP TABLE IF EXISTS {0}", QuoteIdentifier(tableName));
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// This method will drop (delete) all the tables in the database.
        /// </summary>
        public void DropAllTables()
        {
            using (var cmd = CreateCommand())
            {
                // Newest first, so that the tables holding references go before the tables they
                // reference; SQLite's own tables, such as sqlite_sequence, can't be dropped.
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY rowid DESC";
                var dt = GetDataTable(cmd);
                // The table list is read in full into the DataTable before any table is dropped,
                // so dropping does not disturb the query being read.
                if (dt.Rows.Count > 0)
                    foreach (DataRow row in dt.Rows)
                        DropTable(row.Field<string>("name"));
            }
        }

        /// <summary>
        /// This method can be used to add a column to an existing table. If the table does not
        /// exist, an exception will be raised. If the table already contains a column with the specified
        /// name, no action will be taken.
        /// </summary>
        /// <param name="tableName">The name of the table to add the column to.</param>
        /// <param name="columnInfo">The description of the column to add.</param>
        public void AddTableColumn(string tableName, ColumnInfo columnInfo)
        {
            // Foreign key columns are always made nullable further down, and that cannot sit with
            // a primary key.
            if (columnInfo.PrimaryKey && columnInfo.ForeignKey.HasValue())
                throw new InvalidOperationException("A column cannot be both a Primary Key and a Foreign Key");

            bool nullable;
            string defaultValueAsString;
            var dbType = this.GetDatabaseType(columnInfo.Type, out nullable, out defaultValueAsString);

            if (ColumnExists(tableName, columnInfo.Name, dbType))
                return;                

            // I'm setting strings to not be case senstive...
            if (dbType == "TEXT")
                dbType = "TEXT COLLATE NOCASE";

            // Nullable so that rows can be added with the reference not yet set, which is why
            // DEFAULT NULL is written below.
            if (columnInfo.ForeignKey.HasValue())
                nullable = true;

            var alterCommand = new StringBuilder();
            alterCommand.AppendFormat("ALTER TABLE {0} ADD COLUMN {1} {2}", QuoteIdentifier(tableName), QuoteIdentifier(columnInfo.Name), dbType);

            if (columnInfo.PrimaryKey)
                alterCommand.Append(" PRIMARY KEY AUTOINCREMENT UNIQUE");

            // SQLite does not allow adding a NOT NULL column without a default, so each non-null
            // branch below gives one.
            if (!nullable)
                alterCommand.Append(" NOT NULL");

            // Which default applies: a foreign key always gets NULL, then an explicit DefaultValue
            // quoted as a literal, then the type default for non-null columns. For example a
            // non-null Int32 gets DEFAULT '0', and a non-null string gets DEFAULT ''.
            if (columnInfo.ForeignKey.HasValue())
                alterCommand.Append(" DEFAULT NULL");
            else if (!String.IsNullOrEmpty(columnInfo.DefaultValue))
                alterCommand.AppendFormat(" DEFAULT {0}", QuoteLiteral(columnInfo.DefaultValue));
            else if (!nullable)
                alterCommand.AppendFormat(" DEFAULT '{0}'", defaultValueAsString);

            if (columnInfo.ForeignKey.HasValue())
                alterCommand.AppendFormat(" REFERENCES {0}({1})", QuoteIdentifier(columnInfo.ForeignKey.ForeignTable), QuoteIdentifier(columnInfo.ForeignKey.ForeignField));

            LogDebugMessage(string.Format(" - {0}", alterCommand.ToString()));

            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = alterCommand.ToString();
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// This method can be used to add a column to an existing table. If the table does not
        /// exist, an exception will be raised. If the table already contains a column with the specified
        /// name, no action will be taken.
        /// </summary>
        /// <param name="tableName">The name of the table to add the column to.</param>
        /// <param name="columnName">The name of the column to add.</param>
        public void AddTableColumn(string tableName, string columnName, Type columnType)
        {
            AddTableColumn(tableName, new ColumnInfo
                {
                    Name = columnName,
                    Type = columnType
                });
        }

        /// <summary>
        /// This method can be used to add a column to an existing table. If the table does not
        /// exist, an exception will be raised. If the table already contains a column with the specified
        /// name, no action will be taken.
        /// </summary>
        /// <param name="tableName">The name of the table to add the column to.</param>
        /// <param name="columnName">The name of the column to add.</param>
        /// <param name="columnType">The type of column to add.</param>
        /// <param name="defaultValue">The DEFAULT value for the column.</param>
        public void AddTableColumn(string tableName, string columnName, Type columnType, string defaultValue)
        {
            AddTableColumn(tableName, new ColumnInfo
            {
                Name = columnName,
                Type = columnType,
                DefaultValue = defaultValue
            });
        }

        /// <summary>
        /// This method can be used to add a column to an existing table. If the table does not
        /// exist, an exception will be raised. If the table already contains a column with the specified
        /// name, no action will be taken.
        /// </summary>
        /// <param name="tableName">The name of the table to add the column to.</param>
        /// <param name="columnName">The name of the column to add.</param>
        /// <param name="columnType">The type of column to add.</param>
        /// <param name="primaryKey">Whether this is a primary key or not. SQLite can't add a
        /// PRIMARY KEY column to an existing table, so true throws unless the column exists.</param>
        public void AddTableColumn(string tableName, string columnName, Type columnType, bool primaryKey)
        {
            AddTableColumn(tableName, new ColumnInfo
            {
                Name = columnName,
                Type = columnType,
                PrimaryKey = primaryKey
            });
        }

        /// <summary>
        /// This method can be used to add a row to the specified table.
        /// </summary>
        /// <param name="tableName">The name of the table to add the row to.</param>
        /// <param name="row">The data for the row.</param>
        public void AddTableRow(string tableName, object row)
        {
            using (var cmd = CreateCommand())
            {
                var columnList = new StringBuilder();
                var dataList = new StringBuilder();
                string dataItem;

                // Each property becomes a column of the same name, using public properties only.
                // Unsupported types are skipped, and so are null values, so the column default
                // applies to them.
                foreach (var prop in row.GetType().GetProperties())
                {
                    // we only know how to handle certain types of properties...
                    if (!IsValidType(prop.PropertyType))
                        continue;

                    // if the property is null, ignore it..
                    if (prop.GetValue(row, null) == null)
                        continue;

                    // Property names come from reflection and are put in the SQL unquoted, while
                    // the values are passed as parameters.
                    columnList.AppendFormat("{0}, ", prop.Name);
                    dataItem = "@" + prop.Name;
                    dataList.AppendFormat("{0}, ", dataItem);
                    cmd.Parameters.AddWithValue(dataItem, prop.GetValue(row, null));
                }

                // remove trailing comma...
                columnList.Remove(columnList.Length - 2, 2);
                // If no property qualified, both builders are empty and Remove throws
                // ArgumentOutOfRangeException before any SQL is run.
                dataList.Remove(dataList.Length - 2, 2);

                // now insert the data...
                var sb = new StringBuilder();
                sb.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2})", QuoteIdentifier(tableName), columnList.ToString(), dataList.ToString());
                cmd.CommandText = sb.ToString();
                ExecuteNonQuery(cmd);
            }
        }
        #endregion

        #region Helper Methods...
        /// <summary>
        /// This method can be used to determine if a table exists in a database.
        /// </summary>
        /// <param name="tableName">The name of the table to check.</param>
        /// <returns></returns>
        protected bool TableExists(string tableName)
        {
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=@tableName";
                cmd.Parameters.AddWithValue("@tableName", tableName);

                var results = GetDataTable(cmd);

                if (results.Rows.Count > 0)
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// This method can be used to determine if a column exists in a table.
        /// </summary>
        /// <param name="tableName">The name of the table to check.</param>
        /// <param name="columnName">The name of the column to check.</param>
        /// <param name="columnType">The type of column to check.</param>
        /// <returns></returns>
        protected bool ColumnExists(string tableName, string columnName, string columnType)
        {
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = String.Format("PRAGMA table_info({0})", QuoteLiteral(tableName));
                var results = GetDataTable(cmd);
                foreach (DataRow row in results.Rows)
                {
                    // The match on name is case sensitive, while SQLite treats column names
                    // without regard to case.
                    if (row.Field<string>("name") == columnName)
                    {
                        // check the column type...
                        if (row.Field<string>("type").ToUpper() != columnType.ToUpper())
                            throw new InvalidCastException(String.Format("The column type in the database ({0}) doesn't match the requested column type ({1})",
                                row.Field<string>("type"),
                                columnType));

                        // A name match with a different type throws above instead of returning, so
                        // a changed ColumnInfo type stops schema verification.
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This method will clear (delete) all entires from the specified table.
        /// </summary>
        /// <param name="tableName">The name of the table to clear.</param>
        public void ClearTableData(string tableName)
        {
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + QuoteIdentifier(tableName);
                ExecuteNonQuery(cmd);
                _connection.ExtendedResultCode();
            }
        }

        /// <summary>
        /// This method will retrieve a DataTable from the database using the SQL provided.
        /// </summary>
        /// <param name="sql">The SQL to retrieve the DataTable.</param>
        /// <returns></returns>
        protected DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();

            // Any database error is swallowed, and callers get an empty table, which looks the
            // same as a query with no rows.
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, _connection))
                {
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    dt.Load(reader);
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }

            return dt;
        }

        /// <summary>
        /// This method will retrieve a DataTable from the database using the command specified.
        /// </summary>
        /// <param name="cmd">The SQL Query to use to retrieve the DataTable.</param>
        /// <returns></returns>
        protected DataTable GetDataTable(SQLiteCommand cmd)
        {
            DataTable dt = new DataTable();

            try
            {
                // The caller's command is neither disposed nor given parameters here; whoever
                // created it must dispose it.
                SQLiteDataReader reader = cmd.ExecuteReader();
                dt.Load(reader);
                reader.Close();
            }
            catch (Exception)
            {
            }

            return dt;
        }

        protected int ExecuteNonQuery(string sql)
        {
            // A statement that the database rejects throws to the caller. 0 means it ran but
            // changed no rows.
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _connection))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        protected int ExecuteNonQuery(SQLiteCommand cmd)
        {
            return cmd.ExecuteNonQuery();
        }

        protected string ExecuteScalar(string sql)
        {
            // Null stands for three cases: an error, no row, and a NULL value.
            string value = null;

            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, _connection))
                {
                    object o = cmd.ExecuteScalar();
                    if (o != null && o != DBNull.Value)
                        value = o.ToString();
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        protected string ExecuteScalar(SQLiteCommand cmd)
        {
            string value = null;

            try
            {
                object o = cmd.ExecuteScalar();
                if (o != null && o != DBNull.Value)
                    value = o.ToString();
            }
            catch (Exception)
            {
            }

            return value;
        }

        /// <summary>
        /// This method can be used to determine if a given type is valid for an insert into the
        /// SQLite database engine.
        /// </summary>
        /// <param name="type">The type of object to check.</param>
        /// <returns></returns>
        protected bool IsValidType(Type type)
        {
            Type newtype = type;

            // handle Nullables. I don't want to use the actual type, but rather what's inside the nullable
            // tag...
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                newtype = type.GetGenericArguments()[0];

            // This must cover every type that GetDatabaseType maps. Guid is accepted here but
            // falls through to TEXT there.
            if (newtype == typeof(System.Int32) ||
                newtype == typeof(System.String) ||
                newtype == typeof(System.Guid) ||
                newtype == typeof(System.DateTime) ||
                newtype == typeof(System.Boolean))
                return true;

            return false;
        }

        /// <summary>
        /// This method returns the SQL Type for a given .NET type.
        /// </summary>
        /// <param name="type">The type of object to return the equivalent SQLite type</param>
        /// <returns></returns>
        protected string GetDatabaseType(Type type, out bool nullable, out string defaultValue)
        {
            Type newtype = type;
            nullable = false;

            // handle Nullables. I don't want to use the actual type, but rather what's inside the nullable
            // tag...
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                newtype = type.GetGenericArguments()[0];
                // Only Nullable<T> makes a column nullable. Reference types such as string come
                // out NOT NULL with a default of ''.
                nullable = true;
            }

            // set the database native types to those defined by the .NET types...
            if (newtype == typeof(System.Int32))
            {
                defaultValue = "0";
                return "INTEGER";
            }
            
            if (newtype == typeof(System.Boolean))
            {
                // A non-null boolean column defaults to true, not false.
                defaultValue = "1";
                return "BOOLEAN";
            }

            if (newtype == typeof(System.DateTime))
            {
                // The form that SQLite and its provider read as a date, whatever the culture.
                defaultValue = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                return "DATETIME";
            }

            // default to TEXT for everything else...
            defaultValue = "";
            return "TEXT";
        }

        /// <summary>
        /// Quotes a table or column name so it can be placed safely in SQL text.
        /// </summary>
        protected static string QuoteIdentifier(string name)
        {
            // Inner double quotes are doubled, so a"b becomes "a""b" and a null name becomes "".
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Quotes a string value so it can be placed safely in SQL text.
        /// </summary>
        protected static string QuoteLiteral(string value)
        {
            // Inner single quotes are doubled, so it's becomes 'it''s'.
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
        #endregion
    }
}
