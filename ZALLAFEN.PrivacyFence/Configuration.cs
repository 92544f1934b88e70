/*
 * Wraps one SQLite settings database behind an application-facing API. Every method forwards to
 * the same _db instance, and two read methods reshape its string results into TrustedApp and
 * ProtectedExtension objects. Writes are bracketed by BeginSave, which calls ClearAllSettings
 * before the database's BeginSave, and CommitChanges, which calls CommitSave. Flags for initial
 * setup, security and signed-application trust are read and written one call at a time, and
 * Dispose closes the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALLAFEN.PrivacyFence.Models;

namespace ZALLAFEN.PrivacyFence
{
    /// <summary>
    /// A program filename with its allowed and blocked extension lists, as assembled by
    /// GetTrustedApplications; both lists are always non-null there.
    /// </summary>
    public class TrustedApp
    {
        public string Filename { get; set; }
        public List<string> AllowedExtensions { get; set; }
        public List<string> BlockedExtensions { get; set; }
    }

    public class ProtectedExtension
    {
        public string Extension { get; set; }
    }

    public class Configuration : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Created with the Configuration and shared by every method; Dispose closes it, and
        /// nothing here reopens it.
        /// </summary>
        private SQLiteSettingsDatabase _db = new SQLiteSettingsDatabase();


        public Configuration()
        {

        }

        public void Dispose()
        {
            _db.Close();
        }

        public void BeginSave()
        {
            // The order matters: ClearAllSettings runs before the database's BeginSave, and only
            // CommitChanges calls CommitSave, so callers pair the two around their Add and Remove
            // calls.
            _db.ClearAllSettings();
            _db.BeginSave();
        }

        public void CommitChanges()
        {
            _db.CommitSave();
        }

        public void AddRestrictedExtension(string extension)
        {
            _db.AddProtectedExtension(extension);
        }

        public void RemoveRestrictedExtension(string extension)
        {
            _db.RemoveProtectedExtension(extension);
        }

        public void AddAllowedProgram(string program, string extension)
        {
            _db.AddAllowedProgram(program, extension);
        }

        public void RemoveAllowedExtensionFromProgram(string program, string extension)
        {
            _db.RemoveAllowedExtensionFromProgram(program, extension);
        }

        public void AddProgram(string program)
        {
            _db.AddProgram(program);
        }

        public void RemoveProgram(string program)
        {
            _db.RemoveProgram(program);
        }

        public void AddBlockedProgram(string program, string extension)
        {
            _db.AddBlockedProgram(program, extension);
        }

        public IEnumerable<ProtectedExtension> GetProtectedFileTypes()
        {
            // GetProtectedExtensions is called now, but Select is deferred, so new
            // ProtectedExtension objects are built each time the result is enumerated.
            return _db.GetProtectedExtensions().Select(ext =>
                new ProtectedExtension() { Extension = ext });
        }

        public List<TrustedApp> GetTrustedApplications()
        {
            List<TrustedApp> apps = new List<TrustedApp>();

            // Each program costs two more database reads, one for allowed and one for blocked
            // extensions, so two programs mean five reads in all; with no programs the result is
            // an empty list, never null.
            foreach (var program in _db.GetPrograms())
            {
                TrustedApp app = new TrustedApp()
                {
                    Filename = program,
                    AllowedExtensions = new List<string>(),
                    BlockedExtensions = new List<string>(),
                };
                foreach (var ext in _db.GetAllowedProgramExtensions(program))
                {
                    app.AllowedExtensions.Add(ext);
                }
                foreach (var ext in _db.GetBlockedProgramExtensions(program))
                {
                    app.BlockedExtensions.Add(ext);
                }
                apps.Add(app);
            }

            return apps;
        }

        
        public bool GetInitialSetup()
        {
            return _db.GetInitialSetup();
        }

        public void SetInitialSetup(bool value)
        {
            _db.SetInitialSetup(value);
        }

        public bool GetSecurityEnabled()
        {
            return _db.GetSecurityEnabled();
        }

        public void SetSecurityEnabled(bool value)
        {
            _db.SetSecurityEnabled(value);
        }

        public bool GetTrustSignedApplications()
        {
            return _db.GetTrustSignedApplications();
        }

        public void SetTrustSignedApplications(bool value)
        {
            _db.SetTrustSignedApplications(value);
        }
        public Models.SettingsSnapshot GetCurrentSettingsSnapshot()
        {
            return _db.GetSnapshot();
        }
    }

    internal class DriverNotification
    {

    }
}
