/*
 * Stores the path of a SQLite file, reading and writing it under a lock on the object, and derives
 * the item name from it; for example "data/run1.db" gives "run1".
 */
using System.IO;

namespace TalriZa.Model
{
	public class BaseItem
	{

		private string _sqliteFilePath;


		public BaseItem(string fileName)
		{
			_sqliteFilePath = fileName;
		}

		public virtual string Name => Path.GetFileNameWithoutExtension(_sqliteFilePath); // name without file extension


		public virtual string SqliteFilePath
		{
			get
			{
				lock (this)
				{
					return _sqliteFilePath;
				}
			}
			set
			{
				lock (this)
				{
					_sqliteFilePath = value;
				}
			}
		}
	}
}
