/*
 * Holds one message header's date, text and modification serial. Modified and Value are read and
 * written under a per-instance lock, while Date is a plain field. Clone gives a copy that carries
 * the same values but has its own lock.
 */
using System;

namespace TalriZa.Model
{
    public class MessageHeader : ICloneable
    {
        private int _modified;
        private object _padlock;
        private DateTime _date;
        private string _value;

        public MessageHeader(DateTime date, string value, int modified)
        {
            _padlock = new object();
            Date = date;
            Value = value;
            Modified = modified;
        }

        public int Modified
        {
            get
            {
                lock (_padlock)
                {
                    return _modified;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _modified = value;
                }
            }
        }

        public string Value
        {
            get
            {
                lock (_padlock)
                {
                    return _value;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _value = value;
                }
            }
        }

        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
            }
        }

        public object Clone()
        {
            lock (_padlock)
            {
                // MemberwiseClone also copies the _padlock reference. A fresh lock object is
                // assigned so that the copy and the source do not contend on a single lock.
                MessageHeader newObject = (MessageHeader)MemberwiseClone();
                newObject._padlock = new object();
                return newObject;
            }
        }
    }
}
