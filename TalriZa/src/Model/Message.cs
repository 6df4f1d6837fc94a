/*
 * Keeps a set of dated text headers keyed by integer id, plus counters that let a caller sync only
 * what changed. AddHeader issues ids and modification serials from the shared State counters.
 * GetHeaders returns the headers whose serial is above a given value, and GetDeletedHeaders
 * reports the ids removed since the last ClearDeletedHeaders. SetUpdatedHeaders merges incoming
 * headers and raises the counters to match. After construction, every read or write of the
 * headers, deletions and counters takes the one private lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace TalriZa.Model
{
    public class Message : BaseItem
	{
		/// <summary>
		/// == and != rely on ValueType equality, so two states match only when HeaderModified,
		/// MaxId and FullRefreshCounter are all equal. For example, State == LastSyncState fails as
		/// soon as any one counter differs.
		/// </summary>
		public struct StateStruct
		{
			public int HeaderModified;
			public int MaxId;
			public int FullRefreshCounter;
			public static bool operator !=(StateStruct c1, StateStruct c2)
			{
				return !c1.Equals(c2);
			}

			public static bool operator ==(StateStruct c1, StateStruct c2)
			{
				return c1.Equals(c2);
			}


			public override bool Equals(object obj)
			{
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}

		/// <summary>
		/// The keys are the ids issued from MaxId or supplied by SetUpdatedHeaders.
		/// </summary>
		private readonly Dictionary<int, MessageHeader> _noteHeaders;
		private StateStruct _state;
		private StateStruct _lastSyncState;

		/// <summary>
		/// Holds deleted ids with no duplicates until ClearDeletedHeaders empties the list.
		/// </summary>
		private readonly List<int> _deleteHeaders = new List<int>();
		private object _padlock = new object();

		public Message(string fileName)
			: base(fileName)
		{
			_noteHeaders = new Dictionary<int, MessageHeader>();

			_state.HeaderModified = 0;
		}

		/// <summary>
		/// The struct is stored and returned as a copy under the lock, so a reader never sees it
		/// half written. Nothing else in this class reads it.
		/// </summary>
		public StateStruct LastSyncState
		{
			get
			{
				lock (_padlock)
				{
					return _lastSyncState;
				}
			}
			set
			{
				lock (_padlock)
				{
					_lastSyncState = value;
				}
			}
		}

		/// <summary>
		/// Get the current state of the message store
		/// </summary>
		public StateStruct State
		{
			get
			{
				lock (_padlock)
				{
					return _state;
				}
			}
		}

		/// <summary>
		/// Get all the modifed headers after the given modified serial number
		/// </summary>
		public Dictionary<int, MessageHeader> GetHeaders(int afterModified = 0)
		{
			// Returns a new dictionary that holds the same MessageHeader objects, filtered by
			// Modified > afterModified. For example, with serials 1, 2 and 3 and afterModified set
			// to 2, only the header with serial 3 is returned. The default of 0 returns every
			// header with a positive serial.
			Dictionary<int, MessageHeader> diffHeaders = new Dictionary<int, MessageHeader>();
			lock (_padlock)
			{
				foreach (KeyValuePair<int, MessageHeader> header in _noteHeaders)
				{
					if (header.Value.Modified > afterModified)
					{
						// Add to list of changes
						diffHeaders[header.Key] = header.Value;
					}
				}
			}

			return diffHeaders;
		}


		public MessageHeader AddHeader(DateTime date, string value)
		{
			lock (_padlock)
			{
				// Both counters rise before the header is built, so a fresh store starts ids and
				// serials at 1. After SetUpdatedHeaders, new ids continue past the largest key
				// loaded, so no existing key is overwritten.
				_state.MaxId++;
				_state.HeaderModified++;

				MessageHeader header = new MessageHeader(date, value, _state.HeaderModified);
				_noteHeaders[_state.MaxId] = header;
				return header;
			}
		}
		
		public void DeleteHeader(int id)
		{
			lock (_padlock)
			{
				// Removing an absent id still records it as deleted, and the counters stay
				// unchanged.
				_noteHeaders.Remove(id);

				if (!_deleteHeaders.Contains(id))
				{
					_deleteHeaders.Add(id);
				}
			}
		}

		public List<int> GetDeletedHeaders()
		{
			lock (_padlock)
			{
				// Returns a copy, so the caller can iterate it while deletes continue.
				return new List<int>(_deleteHeaders);
			}
		}

		/// <summary>
		/// Setup this collection (presumably only done once on construction
		/// from a previously saved data
		/// </summary>
		public void SetUpdatedHeaders(Dictionary<int, MessageHeader>setupHeaders, bool fullRefresh)
		{
			lock (_padlock)
			{
				if (fullRefresh)
				{
					// A full refresh replaces the whole set. Otherwise the incoming headers
					// overwrite entries with the same key and leave the other entries in place.
					_noteHeaders.Clear();
				}

				foreach (KeyValuePair<int, MessageHeader> header in setupHeaders)
				{
					_noteHeaders[header.Key] = header.Value;
					// The counters only ever rise here, even on a full refresh, so later ids and
					// serials stay above anything loaded. For example, loading keys 4 and 9 with
					// serials 7 and 2 leaves MaxId 9 and HeaderModified 7.
					_state.MaxId = Math.Max(_state.MaxId, header.Key);
					_state.HeaderModified = Math.Max(_state.HeaderModified, header.Value.Modified);
				}
			}
		}

		public string GetString()
		{
			lock (_padlock)
			{
				// Writes each header as a block of date and text between dashed lines, followed by
				// a blank line, in dictionary enumeration order.
				StringBuilder sb = new StringBuilder();
				foreach (MessageHeader thisHeader in _noteHeaders.Values)
				{
					sb.AppendLine("--------------------------------------------------------------------------------");
					sb.AppendLine(DateTimeHelper.SafeToString(thisHeader.Date));
					sb.AppendLine(thisHeader.Value);
					sb.AppendLine("--------------------------------------------------------------------------------");
					sb.AppendLine("");
				}
				return sb.ToString();
			}
		}

		internal void SetUpdatedFullRefresh(int value)
		{
			lock (_padlock)
			{
				// Sets only the full-refresh counter; the header set and the other counters are
				// left alone.
				_state.FullRefreshCounter = value;
			}
		}

		internal void ClearDeletedHeaders()
		{
			lock (_padlock)
			{
				// After this call, GetDeletedHeaders returns an empty list until the next
				// DeleteHeader.
				_deleteHeaders.Clear();
			}
		}
	}
}
