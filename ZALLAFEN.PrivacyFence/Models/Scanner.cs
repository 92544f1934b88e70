using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;

namespace ZALLAFEN.PrivacyFence.Models
{
    /// <summary>
    /// The file types, extensions and programs that HKEY_CLASSES_ROOT registers, and one type for
    /// all files, whose only extension is ".*".
    /// </summary>
    public class Scanner
    {
        private readonly ObservableCollection<FileType> _FileTypes = new ObservableCollection<FileType>();
        private readonly ObservableCollection<FileExtension> _FileExtensions = new ObservableCollection<FileExtension>();
        private readonly ObservableCollection<Program> _Programs = new ObservableCollection<Program>();

        public ObservableCollection<FileType> FileTypes
        {
            get { return _FileTypes; }
        }

        public ObservableCollection<FileExtension> FileExtensions
        {
            get { return _FileExtensions; }
        }

        public ObservableCollection<Program> Programs
        {
            get { return _Programs; }
        }

        /// <summary>
        /// Each key ".ext" whose default value names a ProgID is an extension of that ProgID's
        /// type; the executable of the ProgID's shell\open\command is a program of the type.
        /// </summary>
        public void ScanRegistry()
        {
            var types = new Dictionary<string, FileType>(StringComparer.OrdinalIgnoreCase);
            var programs = new Dictionary<string, Program>(StringComparer.OrdinalIgnoreCase);

            foreach (string keyName in Registry.ClassesRoot.GetSubKeyNames())
            {
                if (!keyName.StartsWith("."))
                    continue;

                string progId = ReadDefaultValue(keyName);
                if (String.IsNullOrEmpty(progId))
                    continue;

                FileType type;
                if (!types.TryGetValue(progId, out type))
                {
                    type = new FileType { Name = progId, Description = ReadDefaultValue(progId) ?? progId };
                    types.Add(progId, type);

                    string command = ReadDefaultValue(progId + @"\shell\open\command");
                    if (!String.IsNullOrEmpty(command))
                    {
                        string fileName = ExecutableOf(command);
                        Program program;
                        if (!programs.TryGetValue(fileName, out program))
                        {
                            program = new Program { FileName = fileName };
                            programs.Add(fileName, program);
                        }
                        program.FileTypes.Add(type);
                        type.Programs.Add(program);
                    }
                }

                type.FileExtensions.Add(new FileExtension { Extension = keyName, FileType = type });
            }

            var allFiles = new FileType { Name = "*", Description = "All files" };
            allFiles.FileExtensions.Add(new FileExtension { Extension = ".*", FileType = allFiles });

            foreach (var type in types.Values.Concat(new[] { allFiles }))
            {
                FileTypes.Add(type);
                foreach (var extension in type.FileExtensions)
                    FileExtensions.Add(extension);
            }
            foreach (var program in programs.Values)
                Programs.Add(program);
        }

        private static string ReadDefaultValue(string keyName)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                return key == null ? null : key.GetValue(null) as string;
            }
        }

        /// <summary>
        /// The executable that a command line starts: the quoted part when it begins with a quote,
        /// else everything up to ".exe", else up to the first space.
        /// </summary>
        private static string ExecutableOf(string command)
        {
            command = Environment.ExpandEnvironmentVariables(command.Trim());
            if (command.StartsWith("\""))
                return command.Substring(1).Split('"')[0];

            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe >= 0 ? command.Substring(0, exe + 4) : command.Split(' ')[0];
        }
    }
}
