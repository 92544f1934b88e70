/*
 * Writes test keys under HKEY_CLASSES_ROOT, runs Scanner.ScanRegistry and checks the types,
 * extensions and programs it builds from them, then deletes the keys. The scan also reads the
 * machine's real classes, so the assertions pick out the test's own entries and the all-files
 * type.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZALLAFEN.PrivacyFence.Models;

public class ScannerTests
{
    /// <summary>
    /// Each top-level key the test creates; deleting each as a tree also removes its
    /// shell\open\command subkey.
    /// </summary>
    private static readonly string[] Keys = { ".pftesta", ".pftestb", ".pftestc", ".pftestd", "PFTest.Document", "PFTest.Other" };

    private static void SetDefault(string keyName, string value)
    {
        using (var key = Registry.ClassesRoot.CreateSubKey(keyName))
            key.SetValue(null, value);
    }

    [Fact]
    public void ScanRegistryFindsTypesExtensionsAndPrograms()
    {
        Environment.SetEnvironmentVariable("PFTEST_APPS", @"C:\Apps");
        SetDefault(".pftesta", "PFTest.Document");
        SetDefault(".pftestb", "PFTest.Document");
        // Has no default value, so the scanner skips it and .pftestc gets no extension.
        Registry.ClassesRoot.CreateSubKey(".pftestc").Close();
        SetDefault(".pftestd", "PFTest.Other");
        SetDefault("PFTest.Document", "PF test document");
        SetDefault(@"PFTest.Document\shell\open\command", "\"C:\\Apps\\PF Test.exe\" \"%1\"");
        // Expands to "C:\Apps\pf test.EXE /open %1" and is cut after ".EXE", which matches the
        // Document command's path without regard to case, so both types share one program.
        SetDefault(@"PFTest.Other\shell\open\command", @"%PFTEST_APPS%\pf test.EXE /open %1");
        try
        {
            var scanner = new Scanner();
            scanner.ScanRegistry();

            var document = scanner.FileTypes.Single(t => t.Name == "PFTest.Document");
            Assert.Equal("PF test document", document.Description);
            Assert.Equal(new[] { ".pftesta", ".pftestb" }, document.FileExtensions.Select(e => e.Extension).OrderBy(e => e));
            Assert.Same(document, scanner.FileExtensions.Single(e => e.Extension == ".pftestb").FileType);
            Assert.DoesNotContain(scanner.FileExtensions, e => e.Extension == ".pftestc");

            var program = Assert.Single(scanner.Programs, p => p.FileName.StartsWith(@"C:\Apps\", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(@"C:\Apps\PF Test.exe", program.FileName);
            Assert.Equal(new[] { "PFTest.Document", "PFTest.Other" }, program.FileTypes.Select(t => t.Name).OrderBy(n => n));
            Assert.Same(program, Assert.Single(document.Programs));

            var allFiles = scanner.FileExtensions.Single(e => e.Extension == ".*").FileType;
            Assert.Equal(new[] { ".*" }, allFiles.FileExtensions.Select(e => e.Extension));
            Assert.Contains(allFiles, scanner.FileTypes);
        }
        finally
        {
            // With false, a missing key throws nothing, so cleanup also works after a partial
            // setup.
            foreach (var key in Keys)
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
        }
    }
}
