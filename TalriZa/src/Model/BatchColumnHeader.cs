/*
 * Holds a column header's text and its Modified counter, each read and written under a private
 * lock, and clones into an independent copy with its own lock.
 */
using System;

namespace TalriZa.Model
{
	// a forward-only column header data structure that is version-able and thread-safe
	public class BatchColumnHeader : ICloneable
	{
		private int _modified;
		private object _padlock;
		private string _value;


		public BatchColumnHeader(string value, int modified)
		{
			// The lock object must exist before the property setters below run, since they lock on
			// it.
			_padlock = new object();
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


		/// <summary>
		/// Lets subclasses synchronise their own state on the same lock as Value and Modified.
		/// </summary>
		protected object Padlock => _padlock;


		public virtual object Clone()
		{
			lock (_padlock)
			{
				var instance = (BatchColumnHeader) MemberwiseClone();
				instance._padlock = new object();
				return instance;
			}
		}
	}
}
