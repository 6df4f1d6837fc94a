/*
 * Describes a data column by id, type key and optional custom name.
 */
namespace TalriZa.Model
{
	public struct DataColumnInfo
	{
		public string CustomName;
		public string Id;
		public string TypeKey;


		public DataColumnInfo(string id, string typeKey, string customName)
		{
			Id = id;
			TypeKey = typeKey;
			CustomName = customName;
		}

		public DataColumnInfo(string id, string typeKey)
		{
			Id = id;
			TypeKey = typeKey;
			CustomName = "";
		}


		public DataColumnInfo(string idAndtypeKey)
		{
			Id = idAndtypeKey;
			TypeKey = idAndtypeKey;
			CustomName = "";
		}

		/// <summary>
		/// Fields joined by '|'; for example ("T1", "Temp", "") gives "T1|Temp|".
		/// </summary>
		public string ToDelimitedString()
		{
			return Id + "|" + TypeKey + "|" + CustomName;
		}
	}
}
