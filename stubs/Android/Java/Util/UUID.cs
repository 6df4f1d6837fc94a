// Stand-in for Java.Util.UUID.
using System;

namespace Java.Util
{
    /// <summary>
    /// Two UUIDs made from one string are not Equal here, since equality is by reference, unlike
    /// Java's UUID, which compares values.
    /// </summary>
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => _value.ToString("D");
    }
}
