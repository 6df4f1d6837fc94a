// Stand-in for Java.Lang.Object, the base of the Java-side objects: a handle that stays non-zero until
// the object is disposed, and the boxing of an int that Java does when an int is passed as an object
// (a view's tag, an animator's value).
using System;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        private static long _lastHandle;

        private readonly object _value;
        private IntPtr _handle;

        public Object()
        {
            _handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
        }

        private Object(object value) : this()
        {
            _value = value;
        }

        public IntPtr Handle => _handle;

        public static implicit operator Object(int value) => new Object(value);

        public static explicit operator int(Object value) => Convert.ToInt32(value._value);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _handle = IntPtr.Zero;
        }

        public override bool Equals(object obj)
        {
            if (_value != null && obj is Object other)
            {
                return _value.Equals(other._value);
            }
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode() => _value != null ? _value.GetHashCode() : base.GetHashCode();

        public override string ToString() => _value != null ? _value.ToString() : base.ToString();
    }
}
