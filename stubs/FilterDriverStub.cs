// Stand-in for the Privacy Fence filter driver, a device driver that is not in this repository and
// is not rebuilt here. Where the driver holds a program's access to a protected file, this writes
// one pending request for the process and the file given on its command line into the
// conversation database, as the driver does, so that the tray program has a request to show.
// Windows only: it records the current user's SID.
//
//     FilterDriverStub.exe <process path> <file path>
using System;
using System.Globalization;
using System.Security.Principal;
using ZALLAFEN.PrivacyFence.Models;

namespace ZALLAFEN.PrivacyFence.Stubs
{
    public static class FilterDriverStub
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: FilterDriverStub <process path> <file path>");
                return 2;
            }

            using (var database = new SQLiteConversationDatabase())
            {
                database.AddTableRow("Conversation", new
                {
                    Status = "Query",
                    FileName = args[1],
                    ProcessName = args[0],
                    UserSid = WindowsIdentity.GetCurrent().User.ToString(),
                    UserResponse = "None",
                    TimeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                });
            }
            return 0;
        }
    }
}
