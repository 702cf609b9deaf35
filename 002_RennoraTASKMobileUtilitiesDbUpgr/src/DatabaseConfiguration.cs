/*
 * Describes one database to upgrade: XML-serialized settings such as name, key table, source file,
 * directory and version flags, plus runtime-only options marked XmlIgnore, such as the connection,
 * skip flags and selection state. Paths come from Directory, used as is when rooted and otherwise
 * joined under PathUtils.CurrentDirectory. This applies to the source file and to the PreScripts
 * and PostScripts folders. Each script list is scanned on first read and then cached for the
 * object's lifetime. Selected raises PropertyChanged so a bound view can track which databases are
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Rennora.IO;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class DatabaseConfiguration : INotifyPropertyChanged
    {
        const string preScriptsDirectory = "PreScripts";
        const string postScriptsDirectory = "PostScripts";

        List<string> preScripts;
        List<string> postScripts;
        bool selected;

        [XmlIgnore]
        public bool SkipPreScripts { get; set; } = false;

        [XmlIgnore] public bool SkipPostScripts { get; set; } = false;

        [XmlIgnore]
        public string LocalDateFuncTimeZone { get; set; } = "GMT Standard Time";

        /// <summary>
        /// A public field, so unlike the XmlIgnore properties it is written and read by XML
        /// serialization.
        /// </summary>
        public bool ShowResources = true;

        /// <summary>
        /// UseDynamicSource starts true, so GetSourceFilePath expects a .dacpac unless a caller
        /// turns it off; Connection and CliProperties start empty rather than null.
        /// </summary>
        public DatabaseConfiguration()
        {
            Connection = new Connection();
            UseDynamicSource = true;
            CliProperties = new Dictionary<string,string>();
        }

        public string DatabaseName { get; set; }

        public string KeyTable { get; set; }

        public string SourceFile { get; set; }

        public string Directory { get; set; }

        public bool WriteVersion { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Example: Directory "C:\Data" and SourceFile "Core.bak" give "C:\Data\Core.bak". With
        /// UseDynamicSource on, the extension is swapped to give "C:\Data\Core.dacpac", which must
        /// exist or a DbUpgradeException is thrown. The static path is returned with no existence
        /// check.
        /// </summary>
        public string GetSourceFilePath()
        {
            var dataPath = Path.IsPathRooted(Directory) ? Path.Combine(Directory, SourceFile) : Path.Combine(PathUtils.CurrentDirectory, Directory, SourceFile);
            if (!UseDynamicSource) return dataPath;
            dataPath = Path.ChangeExtension(dataPath, ".dacpac");
            if (!File.Exists(dataPath)) throw new DbUpgradeException(".dacpac file not found at " + dataPath);
            return dataPath;
        }

        [XmlIgnore]
        public bool UseDynamicSource { get; set; }

        [XmlIgnore]
        public IDictionary<string, string> CliProperties { get; }

        [XmlIgnore]
        public bool IsFromBackup
        {
            // A case-sensitive suffix test, so a name ending ".BAK" does not count as a backup.
            get { return SourceFile.EndsWith(".bak"); }
        }

        [XmlIgnore]
        public List<string> PreScripts
        {
            get
            {
                // The folder is scanned only once: a missing folder still leaves an empty list,
                // not null, so later reads return that cache and files added afterwards are not
                // seen.
                if (preScripts == null)
                {
                    LoadPreScripts();
                }

                return preScripts;
            }
        }

        [XmlIgnore]
        public List<string> PostScripts
        {
            get
            {
                if (postScripts == null)
                    LoadPostScripts();

                return postScripts;
            }
        }

        public bool SupportsCustomIndexes { get; set; }

        [XmlIgnore]
        public bool PreserveCustomIndexes { get; set; }

        [XmlIgnore]
        public List<CustomIndex> CustomIndexesScripts { get; set; }

        [XmlIgnore]
        public Connection Connection { get; private set; }

        [XmlIgnore]
        public bool Selected
        {
            get { return selected; }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies once.
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void LoadPostScripts()
        {
            postScripts = new List<string>();

            var dbPostScriptDirectory = Path.IsPathRooted(Directory) ? Path.Combine(Directory, postScriptsDirectory) : Path.Combine(PathUtils.CurrentDirectory, Directory, postScriptsDirectory);

            FindFiles(dbPostScriptDirectory, postScripts);
        }

        void LoadPreScripts()
        {
            var dbPreScriptDirectory = Path.IsPathRooted(Directory) ? Path.Combine(Directory, preScriptsDirectory) : Path.Combine(PathUtils.CurrentDirectory, Directory, preScriptsDirectory);

            preScripts = new List<string>();

            FindFiles(dbPreScriptDirectory, preScripts);
        }

        /// <summary>
        /// Adds each *.sql file directly inside path, not in subfolders, in the order
        /// Directory.GetFiles returns them, with no sorting here; a missing folder adds nothing.
        /// </summary>
        void FindFiles(string path, List<string> scripts)
        {
            if (System.IO.Directory.Exists(path))
            {
                var files = System.IO.Directory.GetFiles(path, "*.sql");
                scripts.AddRange(files);
            }
        }
    }
}
