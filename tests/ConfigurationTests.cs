/*
 * Checks that settings written through Configuration are read back by a new instance and that each
 * save replaces what was stored. It also checks that rule Ids change with every save, and that
 * single removals and dropped tables leave the expected state. The Save helper writes within one
 * BeginSave and CommitChanges span.
 */
using System.Linq;
using Xunit;
using ZALLAFEN.PrivacyFence;
using ZALLAFEN.PrivacyFence.Models;

public class ConfigurationTests
{
    public ConfigurationTests()
    {
        // xUnit makes a new instance for every test, so this runs before each one, and each test
        // starts from what Databases.Remove leaves.
        Databases.Remove();
    }

    /// <summary>
    /// Writes the settings the way SettingsRepository.Save_DoWork does.
    /// </summary>
    private static void Save(Configuration configuration, bool securityEnabled, string program, params string[] protectedExtensions)
    {
        configuration.BeginSave();
        configuration.SetSecurityEnabled(securityEnabled);
        configuration.SetTrustSignedApplications(false);
        foreach (var extension in protectedExtensions)
        {
            // Each extension is made protected and allowed for the one program, so a repeated
            // extension is written twice.
            configuration.AddRestrictedExtension(extension);
            configuration.AddAllowedProgram(program, extension);
        }
        configuration.CommitChanges();
    }

    [Fact]
    public void ASaveIsReadBackByANewConfiguration()
    {
        using (var configuration = new Configuration())
        {
            // The list repeats "*.doc" and the blocked rule below is added twice in different
            // case; the asserts expect one of each, with the first spelling kept.
            Save(configuration, true, @"C:\Apps\Word.exe", "*.doc", "*.docx", "*.doc");
            configuration.AddBlockedProgram(@"C:\Apps\Word.exe", "*.jpg");
            configuration.AddBlockedProgram(@"c:\apps\word.exe", "*.jpg");
        }

        using (var configuration = new Configuration())
        {
            Assert.True(configuration.GetSecurityEnabled());
            Assert.False(configuration.GetTrustSignedApplications());
            // Never set, so it reads as false.
            Assert.False(configuration.GetInitialSetup());
            Assert.Equal(new[] { "*.doc", "*.docx" }, configuration.GetProtectedFileTypes().Select(e => e.Extension));

            var app = Assert.Single(configuration.GetTrustedApplications());
            Assert.Equal(@"C:\Apps\Word.exe", app.Filename);
            Assert.Equal(new[] { "*.doc", "*.docx" }, app.AllowedExtensions);
            Assert.Equal(new[] { "*.jpg" }, app.BlockedExtensions);
        }
    }

    [Fact]
    public void ASaveDropsWhatItDoesNotWriteBack()
    {
        using (var configuration = new Configuration())
        {
            Save(configuration, true, @"C:\Apps\Word.exe", "*.doc");
            configuration.SetInitialSetup(true);
            // Written outside a save; the second save must drop it, along with the initial-setup
            // flag and the earlier program and extension.
            configuration.AddBlockedProgram(@"C:\Apps\Paint.exe", "*.jpg");

            Save(configuration, false, @"C:\Apps\Notepad.exe", "*.txt");
        }

        using (var configuration = new Configuration())
        {
            Assert.False(configuration.GetSecurityEnabled());
            Assert.False(configuration.GetInitialSetup());
            Assert.Equal(new[] { "*.txt" }, configuration.GetProtectedFileTypes().Select(e => e.Extension));
            var app = Assert.Single(configuration.GetTrustedApplications());
            Assert.Equal(@"C:\Apps\Notepad.exe", app.Filename);
            Assert.Empty(app.BlockedExtensions);
        }
    }

    [Fact]
    public void ARuleAddedAfterASnapshotIsOnlyInTheNextOne()
    {
        using (var settings = new Configuration())
        {
            Save(settings, true, @"C:\Apps\Word.exe", "*.doc");
            var before = settings.GetCurrentSettingsSnapshot();

            // A save clears every row and writes them anew, then the tray program adds a rule.
            Save(settings, true, @"C:\Apps\Word.exe", "*.doc");
            var saved = settings.GetCurrentSettingsSnapshot();
            using (var tray = new Configuration())
                tray.AddBlockedProgram(@"C:\Apps\Paint.exe", "*.jpg");
            var after = settings.GetCurrentSettingsSnapshot();

            // Every rule written by the second save has an Id that none of the first snapshot's
            // rules had.
            Assert.Empty(saved.AllowedProgramExtensionBindings.Select(b => b.Id).Intersect(before.AllowedProgramExtensionBindings.Select(b => b.Id)));
            // The tray's added rule leaves the allowed rules' Ids as they were.
            Assert.Equal(saved.AllowedProgramExtensionBindings.Select(b => b.Id), after.AllowedProgramExtensionBindings.Select(b => b.Id));
            Assert.Empty(saved.BlockedProgramExtensionBindings);
            var rule = Assert.Single(after.BlockedProgramExtensionBindings);
            // The rule's program and extension are found in the same snapshot by their Ids.
            Assert.Equal(@"C:\Apps\Paint.exe", after.Programs.Single(p => p.Id == rule.ProgramId).Name);
            Assert.Equal("*.jpg", after.Extensions.Single(e => e.Id == rule.ExtensionId).Name);
        }
    }

    [Fact]
    public void RemovalsDropOneRuleOrAProgramWithItsRules()
    {
        using (var configuration = new Configuration())
        {
            Save(configuration, true, @"C:\Apps\Word.exe", "*.doc", "*.docx");
            configuration.AddBlockedProgram(@"C:\Apps\Word.exe", "*.jpg");
            configuration.AddAllowedProgram(@"C:\Apps\Paint.exe", "*.jpg");

            // Removing Paint's only allowed rule keeps Paint listed; removing Word also drops its
            // allowed and blocked rules.
            configuration.RemoveAllowedExtensionFromProgram(@"C:\Apps\Paint.exe", "*.jpg");
            configuration.RemoveProgram(@"C:\Apps\Word.exe");
            configuration.RemoveRestrictedExtension("*.doc");

            var app = Assert.Single(configuration.GetTrustedApplications());
            Assert.Equal(@"C:\Apps\Paint.exe", app.Filename);
            Assert.Empty(app.AllowedExtensions);
            Assert.Equal(new[] { "*.docx" }, configuration.GetProtectedFileTypes().Select(e => e.Extension));
        }
    }

    [Fact]
    public void DropAllTablesDropsTheTablesThatRulesReference()
    {
        using (var database = new SQLiteSettingsDatabase())
        {
            database.AddAllowedProgram(@"C:\Apps\Word.exe", "*.doc");
            // A new Configuration must open the file after its tables are dropped and find no
            // trusted applications.
            database.DropAllTables();
        }

        using (var configuration = new Configuration())
            Assert.Empty(configuration.GetTrustedApplications());
    }
}
