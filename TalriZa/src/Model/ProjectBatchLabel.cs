/*
 * A batch label definition: description, type, option list, enabled flag and the modification
 * stamp that Project assigns. Scalar properties lock a per-instance object. Clone gives the copy
 * its own lock, but the copy shares the options list with the original, since MemberwiseClone
 * copies only the list reference.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    public class ProjectBatchLabel : ICloneable
    {
        private readonly List<string> _options;
        private string _description;
        private bool _enabled;
        private ProjectBatchLabelType _labelType;
        private int _modified;

        private object _padlock = new object();

        public ProjectBatchLabel(string description, ProjectBatchLabelType labelType, IEnumerable<string> options,
            bool enabled = true, int modified = 0)
        {
            _description = description;
            _labelType = labelType;
            // Options are copied into a new list, and null gives an empty list. Clear runs on a
            // list that is already empty.
            _options = new List<string>();
            if (options != null)
            {
                _options.Clear();
                _options.AddRange(options);
            }

            _modified = modified;
            _enabled = enabled;
        }

        /// <summary>
        /// A three-argument call binds here rather than to the constructor with optional
        /// parameters. The result is the same: stamp 0 and enabled.
        /// </summary>
        public ProjectBatchLabel(string description, ProjectBatchLabelType labelType, IEnumerable<string> options)
        {
            _description = description;
            _labelType = labelType;
            _options = new List<string>();
            if (options != null)
            {
                _options.Clear();
                _options.AddRange(options);
            }

            _modified = 0;
            _enabled = true;
        }

        public string Description
        {
            get
            {
                lock (_padlock)
                    return _description;
            }
            set
            {
                lock (_padlock)
                    _description = value;
            }
        }

        public bool Enabled
        {
            get
            {
                lock (_padlock)
                    return _enabled;
            }
            set
            {
                lock (_padlock)
                    _enabled = value;
            }
        }

        public ProjectBatchLabelType LabelType
        {
            get
            {
                lock (_padlock)
                    return _labelType;
            }

            set
            {
                lock (_padlock)
                    _labelType = value;
            }
        }

        public int Modified
        {
            get
            {
                lock (_padlock)
                    return _modified;
            }

            set
            {
                lock (_padlock)
                    _modified = value;
            }
        }

        /// <summary>
        /// Returns the live list, so callers edit options without taking the lock and without
        /// changing Modified.
        /// </summary>
        public List<string> Options => _options;

        public object Clone()
        {
            lock (_padlock)
            {
                // _options is a readonly reference, so the clone and the original keep one list.
                // Only the lock is replaced.
                var clone = (ProjectBatchLabel)MemberwiseClone();
                clone._padlock = new object();
                return clone;
            }
        }
    }
}
