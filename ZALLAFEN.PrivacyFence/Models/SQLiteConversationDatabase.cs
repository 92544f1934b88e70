/*
 * Keeps conversation records in one SQLite file that every user of the machine shares.
 * Constructing the class opens that file, and the Open override then creates the Conversation
 * table and any missing columns before any query runs. A row whose Status is 'Query' counts as
 * pending. Callers read pending rows for one user or for all users, write a Status and
 * UserResponse back by Id, and read every other row as completed. Each read turns the returned
 * rows into ConversationItem objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Data.SQLite;

namespace ZALLAFEN.PrivacyFence.Models
{
    public class SQLiteConversationDatabase : SQLiteBase
    {
        #region Conversation Database Information
        #region Public Properties
        /// <summary>
        /// A new array is built on each get. CreateTable already makes Id as INTEGER, so the Id
        /// entry finds the column present and adds nothing. Each String column is not
        /// Nullable&lt;&gt;, so it is added as NOT NULL TEXT with an empty default.
        /// </summary>
        public TableInfo[] Tables
        {
            get
            {
                return new[]
                {
                    new TableInfo
                    {
                        Name = "Conversation",
                        Columns = new[]
                        {
                            new ColumnInfo { Name = "Id", Type = typeof(System.Int32), PrimaryKey = true },
                            new ColumnInfo { Name = "Status", Type = typeof(System.String) },
                            new ColumnInfo { Name = "FileName", Type = typeof(System.String) },
                            new ColumnInfo { Name = "ProcessName", Type = typeof(System.String) },
                            new ColumnInfo { Name = "UserSid", Type = typeof(System.String) },
                            new ColumnInfo { Name = "UserResponse", Type = typeof(System.String) },
                            new ColumnInfo { Name = "TimeStamp", Type = typeof(System.String) }
                        }
                    }
                };
            }
        }

        public static string ConversationDatabaseFileName
        {
            get { return Path.Combine(ConversationDatabasePath, "Conversation.fdb"); }
        }

        /// <summary>
        /// Lies under the machine-wide application data folder, so every user's process reaches the
        /// same file. The base Open creates the folder if it is missing.
        /// </summary>
        public static string ConversationDatabasePath
        {
            get
            {
                return Path.Combine(
                   Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                   "Pelnevia Grand",
                   "Privacy Fence");
            }
        }
        #endregion

        #region Constructors
        public SQLiteConversationDatabase()
        {
            this.Open(ConversationDatabaseFileName);
        }
        #endregion

        #region Database Initialization
        public override void Open(string filename)
        {
            base.Open(filename);
            // Must run after base.Open, because verification throws on a closed connection. It
            // only adds what is missing and never drops existing data.
            this.VerifyDatabaseStructure(this.Tables);
        }
        #endregion
        #endregion

        #region Public Methods
        public List<ConversationItem> GetPendingConversationsForCurrentUser()
        {
            var conversations = new List<ConversationItem>();
            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = "SELECT Id, Status, FileName, ProcessName, UserSid, UserResponse, TimeStamp FROM Conversation WHERE Status = 'Query' AND UserSid = @userSid";
                // A row matches only when UserSid holds exactly the caller's SID string with any
                // braces trimmed.
                cmd.Parameters.AddWithValue("userSid", WindowsIdentity.GetCurrent().User.ToString().Trim(new[] { '{', '}' }));

                // GetDataTable swallows query errors, so a failure comes back as an empty list
                // rather than an exception.
                var dt = this.GetDataTable(cmd);
                foreach (DataRow row in dt.Rows)
                    conversations.Add(new ConversationItem(row));

                return conversations;
            }
        }

        public List<ConversationItem> GetAllPendingConversations()
        {
            var conversations = new List<ConversationItem>();
            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = "SELECT Id, Status, FileName, ProcessName, UserSid, UserResponse, TimeStamp FROM Conversation WHERE Status = 'Query'";

                var dt = this.GetDataTable(cmd);
                foreach (DataRow row in dt.Rows)
                    conversations.Add(new ConversationItem(row));

                return conversations;
            }
        }

        public void UpdatePendingConverstation(ConversationItem item)
        {
            using (var cmd = this.CreateCommand())
            {
                cmd.CommandText = "UPDATE Conversation SET Status = @status, UserResponse = @userResponse WHERE Id = @id";
                cmd.Parameters.AddWithValue("@status", item.Status.ToString());
                // UserResponse must not be null, since ToString is called on it.
                cmd.Parameters.AddWithValue("@userResponse", item.UserResponse.ToString());
                cmd.Parameters.AddWithValue("@id", item.Id);

                // An Id that matches no row changes nothing and raises no error, because the
                // affected-row count is discarded.
                this.ExecuteNonQuery(cmd);
            }
        }

        public List<ConversationItem> GetAllCompletedConversations()
        {
            var conversations = new List<ConversationItem>();
            using (var cmd = this.CreateCommand())
            {
                // Rows whose Status is NULL match neither this query nor the pending ones.
                cmd.CommandText = "SELECT Id, Status, FileName, ProcessName, UserSid, UserResponse, TimeStamp FROM Conversation WHERE Status <> 'Query'";

                var dt = this.GetDataTable(cmd);
                foreach (DataRow row in dt.Rows)
                    conversations.Add(new ConversationItem(row));

                return conversations;
            }
        }
        #endregion
    }
}
