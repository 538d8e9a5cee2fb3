using System.Collections.Generic;
using System.Linq;

namespace Kit_Studio_2021
{
    /// <summary>
    /// Which of the opened files have changes that Save must write.
    /// </summary>
    public class SaveManager
    {
        public Dictionary<string, FileEntry> FileEntries = new Dictionary<string, FileEntry>();

        public bool IsEverythingSaved()
        {
            return !FileEntries.Any(x => x.Value.NeedsSaving);
        }

        public class FileEntry
        {
            public string FileName { get; set; }
            public bool NeedsSaving { get; set; }

            public FileEntry(string fileName)
            {
                FileName = fileName;
            }
        }
    }
}
