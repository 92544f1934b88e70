/*
 * Checks that requests written as the filter driver writes them are listed as pending, and that
 * once answered they move to the completed list. The schema tests build an older Conversation
 * table first, then open the database. They check that its structure check adds a missing column,
 * rejects a changed column type, and passes on an error from SQLite. Each test starts from what
 * Databases.Remove leaves.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using Xunit;
using ZALLAFEN.PrivacyFence.Models;

public class ConversationDatabaseTests
{
    private const string UserSid = "S-1-5-21-1004336348-1177238915-682003330-512";

    public ConversationDatabaseTests()
    {
        Databases.Remove();
    }

    /// <summary>
    /// A pending request as the filter driver writes it.
    /// </summary>
    private static void AddRequest(SQLiteBase database, string processName, string fileName, string timeStamp)
    {
        // The anonymous object's properties give the values of the new row; Status Query with
        // UserResponse None is what the pending list picks up.
        database.AddTableRow("Conversation", new
        {
            Status = "Query",
            FileName = fileName,
            ProcessName = processName,
            UserSid = UserSid,
            UserResponse = "None",
            TimeStamp = timeStamp
        });
    }

    [Fact]
    public void ARequestAnsweredIsListedAsCompleted()
    {
        using (var database = new SQLiteConversationDatabase())
        {
            AddRequest(database, @"C:\Apps\Paint.exe", @"C:\Users\me\photo.jpg", "2026-12-14 08:30:00");
            AddRequest(database, @"C:\Apps\Word.exe", @"C:\Users\me\letter.doc", "2026-12-14 08:31:00");

            // Both requests are pending, and they are found by ProcessName rather than by
            // position.
            var pending = database.GetAllPendingConversations();
            Assert.Equal(2, pending.Count);
            var item = pending.Single(i => i.ProcessName == @"C:\Apps\Paint.exe");
            Assert.Equal(@"C:\Users\me\photo.jpg", item.FileName);
            Assert.Equal(UserSid, item.UserSid);
            Assert.Equal(ConversationItem.UserResponses.None, item.UserResponse);
            // The stored time is taken as UTC, and LocalTimeStamp turns it into local time.
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0, DateTimeKind.Utc).ToLocalTime(), item.LocalTimeStamp);

            item.Status = ConversationItem.Statuses.Block;
            item.UserResponse = ConversationItem.UserResponses.Always;
            // After the update, the answered item leaves the pending list. Read from a new
            // connection, it shows as completed with the Status and UserResponse set here.
            database.UpdatePendingConverstation(item);
        }

        using (var database = new SQLiteConversationDatabase())
        {
            Assert.Equal(@"C:\Apps\Word.exe", Assert.Single(database.GetAllPendingConversations()).ProcessName);
            var completed = Assert.Single(database.GetAllCompletedConversations());
            Assert.Equal(@"C:\Apps\Paint.exe", completed.ProcessName);
            Assert.Equal(ConversationItem.Statuses.Block, completed.Status);
            Assert.Equal(ConversationItem.UserResponses.Always, completed.UserResponse);
        }
    }

    /// <summary>
    /// Makes Conversation.fdb as an older build would have, with the given columns.
    /// </summary>
    private static void CreateOlderFile(params ColumnInfo[] columns)
    {
        using (var older = new SQLiteBase())
        {
            // Uses SQLiteBase with only the given columns, so the file looks as it would before
            // SQLiteConversationDatabase checked it.
            older.Open(SQLiteConversationDatabase.ConversationDatabaseFileName);
            older.VerifyDatabaseStructure(new[] { new TableInfo { Name = "Conversation", Columns = columns } });
            // The row has no FileName, which the test below also leaves out of the older table.
            older.AddTableRow("Conversation", new { Status = "Query", ProcessName = @"C:\Apps\Old.exe", UserResponse = "None", TimeStamp = "2026-12-14 08:00:00" });
        }
    }

    [Fact]
    public void TheSchemaCheckAddsAColumnThatAnOlderFileLacks()
    {
        CreateOlderFile(
            new ColumnInfo { Name = "Status", Type = typeof(string) },
            new ColumnInfo { Name = "ProcessName", Type = typeof(string) },
            new ColumnInfo { Name = "UserResponse", Type = typeof(string) },
            new ColumnInfo { Name = "TimeStamp", Type = typeof(string) });

        // Opening runs the structure check, which must add FileName to the older table.
        using (var database = new SQLiteConversationDatabase())
        {
            AddRequest(database, @"C:\Apps\Word.exe", @"C:\Users\me\letter.doc", "2026-12-14 08:31:00");

            var pending = database.GetAllPendingConversations();
            Assert.Equal(new[] { @"C:\Apps\Old.exe", @"C:\Apps\Word.exe" }, pending.Select(i => i.ProcessName));
            // The row written before FileName existed reads back as an empty string, and rows keep
            // their order of insertion.
            Assert.Equal(new[] { "", @"C:\Users\me\letter.doc" }, pending.Select(i => i.FileName));
        }
    }

    [Fact]
    public void TheSchemaCheckRefusesAColumnWhoseTypeChanged()
    {
        CreateOlderFile(
            new ColumnInfo { Name = "Status", Type = typeof(string) },
            new ColumnInfo { Name = "ProcessName", Type = typeof(string) },
            new ColumnInfo { Name = "UserResponse", Type = typeof(string) },
            new ColumnInfo { Name = "TimeStamp", Type = typeof(DateTime) });

        // TimeStamp is stored as DateTime in the older file, so the check throws
        // InvalidCastException instead of opening.
        Assert.Throws<InvalidCastException>(() => new SQLiteConversationDatabase());
    }

    [Fact]
    public void TheSchemaCheckThrowsWhenTheDatabaseRefusesAColumn()
    {
        using (var database = new SQLiteConversationDatabase())
            Assert.Throws<SQLiteException>(() => database.AddTableColumn("Conversation", "Key", typeof(int), true));
    }

    [Fact]
    public void ADateColumnsDefaultReadsBackAsADate()
    {
        using (var database = new SQLiteBase())
        {
            database.Open(SQLiteConversationDatabase.ConversationDatabaseFileName);
            // A Log table in the same file, with a DateTime column that the row below leaves
            // unset.
            database.VerifyDatabaseStructure(new[] { new TableInfo { Name = "Log", Columns = new[] { new ColumnInfo { Name = "Name", Type = typeof(string) }, new ColumnInfo { Name = "Seen", Type = typeof(DateTime) } } } });
            database.AddTableRow("Log", new { Name = "Paint" });

            using (var cmd = database.CreateCommand())
            {
                cmd.CommandText = "SELECT Seen FROM Log";
                using (var reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // The unset DateTime column reads back as DateTime.MinValue.
                    Assert.Equal(DateTime.MinValue, reader.GetDateTime(0));
                }
            }
        }
    }
}
