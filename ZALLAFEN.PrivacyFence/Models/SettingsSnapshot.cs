using System.Collections.Generic;

namespace ZALLAFEN.PrivacyFence.Models
{
    /// <summary>
    /// The programs, the extensions that their rules name, and the rules, as the settings database
    /// held them at one moment. Ids are never reused, so a rule that a later snapshot holds and
    /// this one doesn't was written after this one was taken.
    /// </summary>
    public class SettingsSnapshot
    {
        public class Entry
        {
            public long Id { get; set; }
            public string Name { get; set; }
        }

        public class Binding
        {
            public long Id { get; set; }
            public long ProgramId { get; set; }
            public long ExtensionId { get; set; }
        }

        public List<Entry> Programs { get; set; }
        public List<Entry> Extensions { get; set; }
        public List<Binding> AllowedProgramExtensionBindings { get; set; }
        public List<Binding> BlockedProgramExtensionBindings { get; set; }
    }
}
