/*
 * A project label: description, value, enabled flag and the modification stamp that Project
 * assigns in SetLabel. Every property locks a per-instance object. Clone gives the copy a fresh
 * lock so the two instances don't share one.
 */
using System;

namespace TalriZa.Model
{
    public class ProjectLabel : ICloneable
    {
        private string _description;
        private bool _enabled;
        private int _modified;
        private string _value;

        private object _padlock = new object();

        /// <summary>
        /// Assigns through the locking properties. A stamp of 0 is not above GetLabels' default of
        /// 0, so such a label is left out of that call until it is stamped.
        /// </summary>
        public ProjectLabel(string description, string value, bool enabled = true, int modified = 0)
        {
            Description = description;
            Value = value;
            Modified = modified;
            Enabled = enabled;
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

        public string Value
        {
            get
            {
                lock (_padlock)
                    return _value;
            }
            set
            {
                lock (_padlock)
                    _value = value;
            }
        }

        public object Clone()
        {
            lock (_padlock)
            {
                // The other fields are strings, bools and ints, so the memberwise copy separates
                // their values. Only the lock needs replacing.
                var clone = (ProjectLabel)MemberwiseClone();
                clone._padlock = new object();
                return clone;
            }
        }
    }
}
