/*
 * Keeps the filter's settings in one SQLite file and checks its structure against Tables on every
 * open. Programs and extensions each get one row per name, which GetOrAddId finds or makes. The
 * allowed and blocked rule tables pair those rows' Ids, and flags are name and text rows in
 * Setting. All writes run through parameterized commands. GetSnapshot reads every rule, program
 * and extension with its Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ZALLAFEN.PrivacyFence.Models
{
    /// <summary>
    /// The settings store: protected extensions, programs with their allowed and blocked
    /// extensions, and the flags. Extensions and programs are stored as written ("*.doc", a full
    /// path) and compared without regard to case.
    /// </summary>
    public class SQLiteSettingsDatabase : SQLiteBase
    {
        #region Settings Database Information
        /// <summary>
        /// Every table also has the Id column that CreateTable makes. Rows are deleted, never the
        /// tables, so AUTOINCREMENT gives each new row an Id that no earlier row had.
        /// </summary>
        public TableInfo[] Tables
        {
            get
            {
                // These column definitions are shared by several tables; Setting reuses Name and
                // adds Value.
                var name = new ColumnInfo { Name = "Name", Type = typeof(System.String) };
                // The rule columns point at the Ids of Program and Extension, which is why those
                // tables stand earlier in the list.
                var programId = new ColumnInfo { Name = "ProgramId", Type = typeof(System.Int32), ForeignKey = new ForeignKeyInfo { ForeignTable = "Program", ForeignField = "Id" } };
                var extensionId = new ColumnInfo { Name = "ExtensionId", Type = typeof(System.Int32), ForeignKey = new ForeignKeyInfo { ForeignTable = "Extension", ForeignField = "Id" } };

                return new[]
                {
                    new TableInfo { Name = "ProtectedExtension", Columns = new[] { name } },
                    new TableInfo { Name = "Program", Columns = new[] { name } },
                    new TableInfo { Name = "Extension", Columns = new[] { name } },
                    new TableInfo { Name = "AllowedProgramExtension", Columns = new[] { programId, extensionId } },
                    new TableInfo { Name = "BlockedProgramExtension", Columns = new[] { programId, extensionId } },
                    new TableInfo { Name = "Setting", Columns = new[] { name, new ColumnInfo { Name = "Value", Type = typeof(System.String) } } }
                };
            }
        }

        public static string SettingsDatabaseFileName
        {
            // The settings file lives in the same folder as the conversation database.
            get { return Path.Combine(SQLiteConversationDatabase.ConversationDatabasePath, "settings.fdb"); }
        }

        public SQLiteSettingsDatabase()
        {
            this.Open(SettingsDatabaseFileName);
        }

        public override void Open(string filename)
        {
            // The connection must be open before the structure check can read or change the
            // tables.
            base.Open(filename);
            this.VerifyDatabaseStructure(this.Tables);
        }
        #endregion

        #region Saving
        /// <summary>
        /// Writes between BeginSave and CommitSave are stored together at CommitSave; any other
        /// write is stored at once.
        /// </summary>
        public void BeginSave()
        {
            // Plain SQL transaction commands: SQLite refuses a second BEGIN while one is open, so
            // each BeginSave needs its CommitSave before the next.
            this.ExecuteNonQuery("BEGIN TRANSACTION");
        }

        public void CommitSave()
        {
            this.ExecuteNonQuery("COMMIT TRANSACTION");
        }

        public void ClearAllSettings()
        {
            // In reverse order, so that the rules go before the rows they reference.
            foreach (var table in this.Tables.Reverse())
                this.ClearTableData(table.Name);
        }
        #endregion

        #region Protected Extensions
        public void AddProtectedExtension(string extension)
        {
            // The returned Id is not needed; adding an extension that is already there changes
            // nothing.
            this.GetOrAddId("ProtectedExtension", extension);
        }

        public void RemoveProtectedExtension(string extension)
        {
            // Removing an extension that is not there deletes nothing and raises no error.
            this.Execute("DELETE FROM ProtectedExtension WHERE Name = @name", extension);
        }

        public IEnumerable<string> GetProtectedExtensions()
        {
            // ORDER BY Id gives the order of insertion; the query has no @name, so the null
            // argument is bound but unused.
            return this.GetNames("SELECT Name FROM ProtectedExtension ORDER BY Id", null);
        }
        #endregion

        #region Programs
        public void AddProgram(string program)
        {
            this.GetOrAddId("Program", program);
        }

        public void RemoveProgram(string program)
        {
            // One command, with @name bound once for all three statements. The rules go before the
            // program row, so none is left pointing at a removed Id; the program's extension rows
            // stay.
            this.Execute("DELETE FROM AllowedProgramExtension WHERE ProgramId IN (SELECT Id FROM Program WHERE Name = @name); " +
                         "DELETE FROM BlockedProgramExtension WHERE ProgramId IN (SELECT Id FROM Program WHERE Name = @name); " +
                         "DELETE FROM Program WHERE Name = @name", program);
        }

        public IEnumerable<string> GetPrograms()
        {
            return this.GetNames("SELECT Name FROM Program ORDER BY Id", null);
        }

        public void AddAllowedProgram(string program, string extension)
        {
            // Adds the program and extension rows when needed, then the rule unless that pair is
            // already there.
            this.AddBinding("AllowedProgramExtension", program, extension);
        }

        public void AddBlockedProgram(string program, string extension)
        {
            this.AddBinding("BlockedProgramExtension", program, extension);
        }

        public void RemoveAllowedExtensionFromProgram(string program, string extension)
        {
            using (var cmd = this.CreateCommand())
            {
                // Only the rule goes; the program and extension rows stay, so the program is still
                // listed with nothing allowed.
                cmd.CommandText = "DELETE FROM AllowedProgramExtension WHERE ProgramId IN (SELECT Id FROM Program WHERE Name = @program) AND ExtensionId IN (SELECT Id FROM Extension WHERE Name = @extension)";
                cmd.Parameters.AddWithValue("@program", program);
                cmd.Parameters.AddWithValue("@extension", extension);
                this.ExecuteNonQuery(cmd);
            }
        }

        public IEnumerable<string> GetAllowedProgramExtensions(string program)
        {
            return this.GetBindingExtensions("AllowedProgramExtension", program);
        }

        public IEnumerable<string> GetBlockedProgramExtensions(string program)
        {
            return this.GetBindingExtensions("BlockedProgramExtension", program);
        }
        #endregion

        #region Flags
        public bool GetInitialSetup()
        {
            // A flag that was never set reads as false.
            return this.GetFlag("InitialSetup");
        }

        public void SetInitialSetup(bool value)
        {
            this.SetFlag("InitialSetup", value);
        }

        public bool GetSecurityEnabled()
        {
            return this.GetFlag("SecurityEnabled");
        }

        public void SetSecurityEnabled(bool value)
        {
            this.SetFlag("SecurityEnabled", value);
        }

        public bool GetTrustSignedApplications()
        {
            return this.GetFlag("TrustSignedApplications");
        }

        public void SetTrustSignedApplications(bool value)
        {
            this.SetFlag("TrustSignedApplications", value);
        }
        #endregion

        #region Snapshot
        public SettingsSnapshot GetSnapshot()
        {
            // The rules are read first: another process adds a rule's program and extension
            // before the rule, so every rule read here finds both below.
            return new SettingsSnapshot
            {
                AllowedProgramExtensionBindings = this.GetBindings("AllowedProgramExtension"),
                BlockedProgramExtensionBindings = this.GetBindings("BlockedProgramExtension"),
                Programs = this.GetEntries("Program"),
                Extensions = this.GetEntries("Extension")
            };
        }

        private List<SettingsSnapshot.Entry> GetEntries(string table)
        {
            // Table names go through QuoteIdentifier, since they cannot be bound as parameters;
            // Ids are read as long.
            return this.GetDataTable("SELECT Id, Name FROM " + QuoteIdentifier(table)).AsEnumerable()
                .Select(row => new SettingsSnapshot.Entry { Id = row.Field<long>("Id"), Name = row.Field<string>("Name") })
                .ToList();
        }

        private List<SettingsSnapshot.Binding> GetBindings(string table)
        {
            // Each rule keeps its own Id, so a rule deleted and written again shows up with a new
            // one in a later snapshot.
            return this.GetDataTable("SELECT Id, ProgramId, ExtensionId FROM " + QuoteIdentifier(table)).AsEnumerable()
                .Select(row => new SettingsSnapshot.Binding { Id = row.Field<long>("Id"), ProgramId = row.Field<long>("ProgramId"), ExtensionId = row.Field<long>("ExtensionId") })
                .ToList();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Adds a row of that name to a table of names unless one is there, and returns its Id.
        /// </summary>
        private long GetOrAddId(string table, string name)
        {
            using (var cmd = this.CreateCommand())
            {
                cmd.Parameters.AddWithValue("@name", name);
                // The insert adds a row only when none has that name: adding "*.doc" a second time
                // inserts nothing.
                cmd.CommandText = String.Format("INSERT INTO {0} (Name) SELECT @name WHERE NOT EXISTS (SELECT 1 FROM {0} WHERE Name = @name)", QuoteIdentifier(table));
                this.ExecuteNonQuery(cmd);

                cmd.CommandText = String.Format("SELECT Id FROM {0} WHERE Name = @name", QuoteIdentifier(table));
                // The select finds the row either way, new or old, and ExecuteScalar's result is
                // parsed back into the Id; both calls for "*.doc" return the same Id.
                return long.Parse(this.ExecuteScalar(cmd));
            }
        }

        private void AddBinding(string table, string program, string extension)
        {
            using (var cmd = this.CreateCommand())
            {
                // The two Ids come from GetOrAddId, which uses commands of its own, so the program
                // and extension rows exist before the rule that names them is inserted; a pair
                // already present adds nothing.
                cmd.CommandText = String.Format("INSERT INTO {0} (ProgramId, ExtensionId) SELECT @programId, @extensionId WHERE NOT EXISTS (SELECT 1 FROM {0} WHERE ProgramId = @programId AND ExtensionId = @extensionId)", QuoteIdentifier(table));
                cmd.Parameters.AddWithValue("@programId", this.GetOrAddId("Program", program));
                cmd.Parameters.AddWithValue("@extensionId", this.GetOrAddId("Extension", extension));
                this.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Extensions come in the order their rules were added.
        /// </summary>
        private IEnumerable<string> GetBindingExtensions(string table, string program)
        {
            return this.GetNames(String.Format("SELECT e.Name FROM {0} b JOIN Extension e ON e.Id = b.ExtensionId JOIN Program p ON p.Id = b.ProgramId WHERE p.Name = @name ORDER BY b.Id", QuoteIdentifier(table)), program);
        }

        private bool GetFlag(string name)
        {
            // Compared with Boolean.TrueString: SetFlag stores value.ToString(), which is "True"
            // or "False", so a stored false, a missing row and a null Value all read as false.
            return this.GetNames("SELECT Value FROM Setting WHERE Name = @name", name).FirstOrDefault() == Boolean.TrueString;
        }

        private void SetFlag(string name, bool value)
        {
            // Makes the Setting row with Name only, so the UPDATE below has a row to set Value on.
            this.GetOrAddId("Setting", name);
            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = "UPDATE Setting SET Value = @value WHERE Name = @name";
                cmd.Parameters.AddWithValue("@value", value.ToString());
                cmd.Parameters.AddWithValue("@name", name);
                this.ExecuteNonQuery(cmd);
            }
        }

        private void Execute(string sql, string name)
        {
            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@name", name);
                this.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// The first column of every row that the query gives, with @name set to name.
        /// </summary>
        private List<string> GetNames(string sql, string name)
        {
            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@name", name);
                // Each row's first column is read as a string, whatever its name.
                return this.GetDataTable(cmd).AsEnumerable().Select(row => row.Field<string>(0)).ToList();
            }
        }
        #endregion
    }
}
