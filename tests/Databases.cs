using System.IO;
using ZALLAFEN.PrivacyFence.Models;

/// <summary>
/// The tests share the machine's database folder, so each starts by removing both files.
/// </summary>
internal static class Databases
{
    public static void Remove()
    {
        if (Directory.Exists(SQLiteConversationDatabase.ConversationDatabasePath))
            Directory.Delete(SQLiteConversationDatabase.ConversationDatabasePath, true);
    }
}
