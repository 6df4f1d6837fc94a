/*
 * Represents a project stored as a directory holding an info file, and keeps its headers, project
 * labels and batch labels in memory. Each of the three collections has its own counter in
 * StateStruct. A local edit bumps the counter and stamps the item with it, while the SetUpdated
 * methods merge incoming items and raise the counter to their highest stamp. The Get methods
 * taking afterModified return only items stamped later than that value, so passing an earlier
 * counter yields the changes since then. One lock guards all collections and the state.
 */
using TalriZa.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TalriZa.Model
{
    public class Project : BaseItem
    {
        // General Constants
        public const int MaxProjectBatchLabels = 5;
        public const int MaxProjectLabels = 3;
        public const string ProjectInfoFilename = "project.elx";
        /// <summary>
        /// Keyed by caller-chosen ids. Set methods overwrite any existing entry under the same id.
        /// </summary>
        private readonly Dictionary<int, ProjectBatchLabel> _batchLabels;
        private readonly Dictionary<int, ProjectLabel> _labels;

        private Dictionary<string, ProjectHeader> _projectHeaders = new Dictionary<string, ProjectHeader>();

        /// <summary>
        /// _state holds the latest stamp per collection. _lastSyncState is only stored and returned
        /// here, for callers to compare against State.
        /// </summary>
        private StateStruct _state;
        private StateStruct _lastSyncState;

        private object _padlock = new object();
        private string _path = "";
        private string _name = "";

        /// <summary>
        /// The info file path is path/name/project.elx. For example, path C:\P and name Site1 give
        /// C:\P\Site1\project.elx.
        /// </summary>
        public Project(string path, string name, bool isDummy = false)
            : base(Path.Combine(path, name, ProjectInfoFilename))
        {
            _path = path;
            _name = name;
            _labels = new Dictionary<int, ProjectLabel>();
            _batchLabels = new Dictionary<int, ProjectBatchLabel>();
            IsDummy = isDummy;
        }

        /// <summary>
        /// Takes the info file path exactly as given, so it need not match path/name/project.elx.
        /// </summary>
        public Project(string path, string name, string infoFilePath, bool isDummy = false)
            : base(infoFilePath)
        {
            _path = path;
            _name = name;
            _labels = new Dictionary<int, ProjectLabel>();
            _batchLabels = new Dictionary<int, ProjectBatchLabel>();
            IsDummy = isDummy;
        }

        public bool IsDummy { get;  }

        /// <summary>
        /// Relative path from indexedRoot to the folder that contains the info file.
        /// </summary>
        public string GetIndexedRelativePath(string indexedRoot)
        {
            return PathHelper.RelativePathTo(indexedRoot, Path.GetDirectoryName(SqliteFilePath));
        }

        public string ProjectDirectoryPath
        {
            get => Path.Combine(_path, _name);
            // Splits the value into parent folder and folder name, then rebuilds the info path.
            // That assignment re-enters the SqliteFilePath setter, which is why that setter checks
            // for equality.
            set
            {
                _path = Path.GetDirectoryName(value);
                _name = Path.GetFileName(value);
                SqliteFilePath = Path.Combine(_path, _name, ProjectInfoFilename);
            }
        }

        public override string SqliteFilePath
        {
            get => base.SqliteFilePath;
            set
            {
                // Without this check the two setters would call each other forever. Setting
                // X/Y/project.elx stores it, sets the directory to X/Y, and rebuilds the same
                // path, so the loop stops. Setting X/Y/other.elx ends with the path replaced by
                // X/Y/project.elx after one more pass.
                if (value != base.SqliteFilePath)
                {
                    base.SqliteFilePath = value;
                    ProjectDirectoryPath = Path.GetDirectoryName(value);
                }
            }
        }

        public override string Name => _name;
         
        public bool CloudSynchronize
        {
            // Stored as a header. It reads true when the header has never been set.
            get => GetHeader("CLOUD_SYNCHRONIZE", true /* Default setting */);
            set => SetHeader("CLOUD_SYNCHRONIZE", value);
        }

        /// <summary>
        /// Returns a copy of the struct taken under the lock.
        /// </summary>
        public StateStruct State
        {
            get
            {
                lock (_padlock)
                    return _state;
            }
        }

        public StateStruct LastSyncState
        {
            get
            {
                lock (_padlock)
                    return _lastSyncState;
            }
            set
            {
                lock (_padlock)
                    _lastSyncState = value;
            }
        }

        #region ProjectHeaders

        /// <summary>
        /// Returns a new dictionary holding the same header objects whose Modified is above
        /// afterModified. With the default 0, it returns every header stamped by SetHeader, since
        /// those stamps start at 1.
        /// </summary>
        internal Dictionary<string, ProjectHeader> GetHeaders(int afterModified = 0)
        {
            var projectHeaders = new Dictionary<string, ProjectHeader>();
            lock (_padlock)
            {
                foreach (var kv in _projectHeaders)
                {
                    if (kv.Value.Modified > afterModified)
                        projectHeaders.Add(kv.Key, kv.Value);
                }
            }
            return projectHeaders;
        }

        /// <summary>
        /// Merges headers by key and raises HeaderModified to the largest stamp seen, so later
        /// SetHeader calls stamp above them. For example, counter 4 with incoming stamps 2 and 7
        /// ends at 7, and the next SetHeader stamps 8. Incoming stamps are kept as received.
        /// </summary>
        internal void SetUpdatedHeaders(Dictionary<string, ProjectHeader> projectHeaders)
        {
            lock (_padlock)
            {
                foreach (var kv in projectHeaders)
                {
                    _projectHeaders[kv.Key] = kv.Value;
                    _state.HeaderModified = Math.Max(_state.HeaderModified, kv.Value.Modified);
                }
            }
        }

        protected string GetHeader(string projectHeaderType, string defaultValue)
        {
            lock (_padlock)
            {
                if (_projectHeaders.TryGetValue(projectHeaderType, out var header))
                    return header.Value;
                return defaultValue;
            }
        }

        /// <summary>
        /// The stored text is parsed with Convert. Text that does not parse throws instead of
        /// returning the default.
        /// </summary>
        protected bool GetHeader(string projectHeaderType, bool defaultValue)
        {
            lock (_padlock)
            {
                if (_projectHeaders.TryGetValue(projectHeaderType, out var header))
                    return Convert.ToBoolean(header.Value);
                return defaultValue;
            }
        }

        protected int GetHeader(string projectHeaderType, int defaultValue)
        {
            lock (_padlock)
            {
                if (_projectHeaders.TryGetValue(projectHeaderType, out var header))
                    return Convert.ToInt32(header.Value);
                return defaultValue;
            }
        }

        protected long GetHeader(string projectHeaderType, long defaultValue)
        {
            lock (_padlock)
            {
                if (_projectHeaders.TryGetValue(projectHeaderType, out var header))
                    return Convert.ToInt64(header.Value);
                return defaultValue;
            }
        }

        protected DateTime GetHeader(string projectHeaderType, DateTime defaultValue)
        {
            // DateTime is kept in its ToBinary long form, so the default is encoded the same way
            // before the lookup and the result is decoded back.
            return DateTime.FromBinary(GetHeader(projectHeaderType, defaultValue.ToBinary()));
        }

        protected void SetHeader(string projectHeaderType, string value)
        {
            lock (_padlock)
            {
                // A new header with the next stamp is created only when the key is missing or the
                // value differs. Writing the same value changes neither the stamp nor the counter,
                // so it does not show as a change in GetHeaders.
                if (!_projectHeaders.TryGetValue(projectHeaderType, out var header) || header.Value != value)
                    _projectHeaders[projectHeaderType] = new ProjectHeader(value, ++_state.HeaderModified);
            }
        }

        protected void SetHeader(string projectHeaderType, bool value)
        {
            lock (_padlock)
            {
                // The stored text is parsed before comparing, so stored text that is not a boolean
                // throws here.
                if (!_projectHeaders.TryGetValue(projectHeaderType, out var header) ||
                    Convert.ToBoolean(header.Value) != value)
                    _projectHeaders[projectHeaderType] = new ProjectHeader(value.ToString(CultureInfo.InvariantCulture),
                        ++_state.HeaderModified);
            }
        }

        protected void SetHeader(string projectHeaderType, int value)
        {
            lock (_padlock)
            {
                if (!_projectHeaders.TryGetValue(projectHeaderType, out var header) ||
                    Convert.ToInt32(header.Value) != value)
                    _projectHeaders[projectHeaderType] = new ProjectHeader(value.ToString(CultureInfo.InvariantCulture),
                        ++_state.HeaderModified);
            }
        }

        protected void SetHeader(string projectHeaderType, long value)
        {
            lock (_padlock)
            {
                if (!_projectHeaders.TryGetValue(projectHeaderType, out var header) ||
                    Convert.ToInt64(header.Value) != value)
                    _projectHeaders[projectHeaderType] = new ProjectHeader(value.ToString(CultureInfo.InvariantCulture),
                        ++_state.HeaderModified);
            }
        }

        protected void SetHeader(string batchHeaderType, DateTime value)
        {
            // Stored through the long overload, using DateTime.ToBinary.
            SetHeader(batchHeaderType, value.ToBinary());
        }

        #endregion ProjectHeaders

        #region LabelsBatch

        /// <summary>
        /// Linear search by description. Returns true on the first match, whether or not the label
        /// is enabled.
        /// </summary>
        public bool ContainsProjectBatchLabel(string description)
        {
            lock (_padlock)
            {
                foreach (var kv in _batchLabels)
                {
                    if (kv.Value.Description == description)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the id is absent.
        /// </summary>
        public ProjectBatchLabel GetBatchLabel(int id)
        {
            lock (_padlock)
                return _batchLabels.ContainsKey(id) ? _batchLabels[id] : null;
        }

        public int GetBatchLabelCount()
        {
            lock (_padlock)
                return _batchLabels.Count;
        }

        /// <summary>
        /// Same filtering as GetHeaders: a new dictionary holding the stored label objects stamped
        /// above afterModified.
        /// </summary>
        public Dictionary<int, ProjectBatchLabel> GetBatchLabels(int afterModified = 0)
        {
            var labels = new Dictionary<int, ProjectBatchLabel>();
            lock (_padlock)
            {
                foreach (var kv in _batchLabels)
                {
                    if (kv.Value.Modified > afterModified)
                        labels.Add(kv.Key, kv.Value);
                }
            }

            return labels;
        }

        #endregion LabelBatch

        #region LabelsProject

        public ProjectLabel GetLabel(int id)
        {
            lock (_padlock)
                return _labels.ContainsKey(id) ? _labels[id] : null;
        }

        public int GetLabelCount()
        {
            lock (_padlock)
                return _labels.Count;
        }

        public Dictionary<int, ProjectLabel> GetLabels(int afterModified = 0)
        {
            var labels = new Dictionary<int, ProjectLabel>();
            lock (_padlock)
            {
                foreach (var kv in _labels)
                {
                    if (kv.Value.Modified > afterModified)
                        labels.Add(kv.Key, kv.Value);
                }
            }

            return labels;
        }

        /// <summary>
        /// Bumps the counter first, then stamps the passed label object itself. For example, with
        /// counter 3 the label is stored and its Modified becomes 4.
        /// </summary>
        public void SetBatchLabel(int id, ProjectBatchLabel label)
        {
            lock (_padlock)
            {
                _state.BatchLabelModified++;
                _batchLabels[id] = label;
                _batchLabels[id].Modified = _state.BatchLabelModified;
            }
        }

        /// <summary>
        /// Same as SetBatchLabel, but uses the project label counter.
        /// </summary>
        public void SetLabel(int id, ProjectLabel label)
        {
            lock (_padlock)
            {
                _state.LabelModified++;
                _labels[id] = label;
                _labels[id].Modified = _state.LabelModified;
            }
        }

        /// <summary>
        /// Merges labels by id and raises the counter to the largest incoming stamp. Incoming
        /// stamps are kept as received.
        /// </summary>
        internal void SetUpdatedBatchLabels(Dictionary<int, ProjectBatchLabel> batchLabels)
        {
            lock (_padlock)
            {
                foreach (var kv in batchLabels)
                {
                    _batchLabels[kv.Key] = kv.Value;
                    _state.BatchLabelModified = Math.Max(_state.BatchLabelModified, kv.Value.Modified);
                }
            }
        }

        internal void SetUpdatedLabels(Dictionary<int, ProjectLabel> labels)
        {
            lock (_padlock)
            {
                foreach (var kv in labels)
                {
                    _labels[kv.Key] = kv.Value;
                    _state.LabelModified = Math.Max(_state.LabelModified, kv.Value.Modified);
                }
            }
        }

        #endregion LabelsProject

        #region structFlagsState

        /// <summary>
        /// Per-collection high-water stamps. Equals defers to ValueType, which compares field
        /// values, so == holds when all three counters match.
        /// </summary>
        public struct StateStruct
        {
            public int BatchLabelModified;
            public int LabelModified;
            public int HeaderModified;

            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public static bool operator ==(StateStruct c1, StateStruct c2)
            {
                return c1.Equals(c2);
            }

            public static bool operator !=(StateStruct c1, StateStruct c2)
            {
                return !c1.Equals(c2);
            }
        }
        #endregion
    }
}
