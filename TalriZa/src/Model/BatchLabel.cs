/*
 * Holds a label's text and its Modified counter behind a private lock; Clone gives the copy a
 * fresh lock so the original and the copy never block each other.
 */
using System;
using System.Dynamic;

namespace TalriZa.Model
{
	// a forward-only label data structure that is version-able and thread-safe
	public class BatchLabel : ICloneable
	{
		private int _modified;
		private object _padlock;
		private string _value;


		public BatchLabel(string value, int modified)
		{
			_padlock = new object();
			_value = value;
			_modified = modified;
		}

		/// <summary>
		/// Labels built without a counter start at Modified 0.
		/// </summary>
		public BatchLabel(string value)
		{
			_padlock = new object();
			_value = value;
			_modified = 0;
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


		public object Clone()
		{
			lock (_padlock)
			{
				var instance = (BatchLabel) MemberwiseClone();
				// Without a new lock object the copy would share the original's padlock.
				instance._padlock = new object();
				return instance;
			}
		}
	}
}
