/*
 * Holds a string Value and an integer Modified, and each is read and written under a lock on the
 * instance itself.
 */
namespace TalriZa.Model
{
	public class ProjectHeader
	{

		private string _value;
		public string Value
		{
			get
			{
				lock (this)
				{
					return _value;
				}
			}
			set
			{
				lock(this)
				{
					_value = value;
				}
			}
		}

		private int _modified;
		public int Modified
		{
			get
			{
				lock (this)
				{
					return _modified;
				}
			}
			set
			{
				lock(this)
				{
					_modified = value;
				}
			}
		}

		public ProjectHeader(string value, int modified)
		{
			Value = value;
			Modified = modified;
		}
	}
}
