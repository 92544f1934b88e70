/*
 * Represents one record pairing a file name, process path, user SID, status and user response,
 * built from a DataRow whose enum columns hold member names and whose TimeStamp column holds a
 * date string. Read-only helpers derive display values from it: UserName translates the SID,
 * IsSigned runs WinTrust.VerifyEmbeddedSignature on the process path once and caches the answer,
 * and Publisher combines that result with WinCrypt and the file's version resource into a labelled
 * string. Failures in SID translation, or a process file that does not exist, yield "Unknown"
 * instead of an exception.
 */
using System;
using System.Linq;
using ZALLAFEN.PrivacyFence.Util;
using System.Data;
using System.Security.Principal;
using System.Diagnostics;
using System.Security.AccessControl;
using System.IO;
using System.Windows;

namespace ZALLAFEN.PrivacyFence.Models
{
    public class ConversationItem : NotifyPropertyChangedBase
    {
        public long Id { get; private set; }
        /// <summary>
        /// Stored as text and mapped back by Enum.Parse in the DataRow constructor, so renaming a
        /// member stops existing rows from loading.
        /// </summary>
        public enum Statuses
        {
            Unknown,
            Query,
            Allow,
            Block
        }
        public Statuses Status { get; set; }
        public string FileName { get; private set; }
        public string ProcessName { get; private set; }
        public string UserSid { get; private set; }
        public enum UserResponses
        {
            Unknown,
            None,
            Once,
            Always,
            Trust,
            Signed,
        }
        public UserResponses UserResponse { get; set; }
        public DateTime TimeStamp { get; private set; }


        /// <summary>
        /// Null until IsSigned is first read; after that it holds the first result for the object's
        /// lifetime.
        /// </summary>
        private bool? _IsSigned;

        /// <summary>
        /// Leaves Id at 0, Status and UserResponse at Unknown (their zero members) and all strings
        /// null.
        /// </summary>
        public ConversationItem() { }
        public ConversationItem(DataRow record)
        {
            Id = record.Field<long>("Id");
            // Enum.Parse with this overload is case-sensitive and throws on a name that is not a
            // member or on null text.
            Status = (Statuses)Enum.Parse(typeof(Statuses), record.Field<string>("Status"));
            FileName = record.Field<string>("FileName");
            ProcessName = record.Field<string>("ProcessName");
            UserResponse = (UserResponses)Enum.Parse(typeof(UserResponses), record.Field<string>("UserResponse"));
            UserSid = record.Field<string>("UserSid");
            // DateTime.Parse uses the current culture, so the stored format must parse under it.
            TimeStamp = DateTime.Parse(record.Field<string>("TimeStamp"));
        }

        public string UserName
        {
            get
            {
                // Any failure, including a null or malformed SID string or a SID with no mapped
                // account, returns "Unknown".
                try
                {
                    var sid = new SecurityIdentifier(UserSid);
                    var account = (NTAccount)sid.Translate(typeof(NTAccount));

                    return account.ToString();
                }
                catch (Exception)
                {
                    return "Unknown";
                }

            }
        }
        public bool IsSigned
        {
            get
            {
                if (!_IsSigned.HasValue)
                {
                    _IsSigned = WinTrust.VerifyEmbeddedSignature(ProcessName);
                }
                return _IsSigned.Value;
            }
        }
        public string Publisher
        {
            get
            {
                string publisher = String.Empty;

                // first check if exe has a signature
                if (IsSigned)
                {
                    // A signed file whose WinCrypt publisher is empty falls through to the
                    // version-info path and can still be labelled Verified below.
                    publisher = WinCrypt.GetPublisher(ProcessName);
                    if(!String.IsNullOrEmpty(publisher))
                        return publisher + " (Verified)";
                }
                if (!File.Exists(ProcessName))
                    return "Unknown";

                // if no signature, then get version info (provides publisher if available)
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(ProcessName);
                // Example: an unsigned file with CompanyName "X" gives "X (Unverified)"; a signed
                // one whose WinCrypt publisher is empty but CompanyName is "X" gives "X
                // (Verified)".
                publisher = info.CompanyName;

                // if still no publisher, consider unknown and return
                if (String.IsNullOrEmpty(publisher))
                    return "Unknown";

                // if tested from signature... append Verified
                if (IsSigned)
                    return publisher + " (Verified)";

                // otherwise this is just well known (but not trusted)
                return publisher + " (Unverified)";
            }
        }


        public DateTime LocalTimeStamp
        {
            get
            {
                // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged,
                // so a stored string without an offset is read as UTC.
                return TimeStamp.ToLocalTime();
            }
        }
    }


}
