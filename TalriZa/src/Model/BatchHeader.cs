
/*
 * Holds one header value together with the modification counter at which it was set. Both
 * properties lock on the instance itself, so a read never interleaves with a write from another
 * thread.
 */
namespace TalriZa.Model
{
    public class BatchHeader
    {
        private int _modified;
        private string _value;

        public BatchHeader(string value, int modified)
        {
            Value = value;
            Modified = modified;
        }

        public int Modified
        {
            get
            {
                lock (this)
                    return _modified;
            }
            set
            {
                lock (this)
                    _modified = value;
            }
        }

        public string Value
        {
            get
            {
                lock (this)
                    return _value;
            }
            set
            {
                lock (this)
                    _value = value;
            }
        }
    }
}
