/*
 * Holds a reading's own comment plus a list of imported comments, and packs both into one database
 * string.
 */
using System;
using System.Text;

namespace TalriZa.Model
{
	public class Comments
	{

		private string _comment;
		private string[] _importedComments;


		public Comments()
		{
			_comment = string.Empty;
			_importedComments = new string[0];
		}

		public string Comment
		{
			get => _comment;
			set => _comment = value;
		}

		/// <summary>
		/// The comment comes first, then '©' and the imported comments joined by '¦'. Comment "a"
		/// with imports "b" and "c" gives "a©b¦c"; with no imports the comment alone is returned.
		/// Setting null clears both parts.
		/// </summary>
		public string DBComment // return or set the comments in the underlying database format
		{
			get
			{
				if (_importedComments.Length == 0)
				{
					return _comment;
				}
				var sb = new StringBuilder(_importedComments.Length + 1);
				sb.Append(_comment);
				sb.Append("©" + _importedComments[0]);
				for (var i = 1; i < _importedComments.Length; i++)
				{
					sb.Append("¦" + _importedComments[i]);
				}

				return sb.ToString();
			}
			set
			{
				if (value == null)
				{
					_comment = string.Empty;
					_importedComments = new string[0];
					return;
				}
				var idx = value.Split('©');
				_comment = idx[0];
				_importedComments = idx.Length > 1 ? idx[1].Split('¦') : new string[0];
			}
		}

		public string[] ImportedComments
		{
			get => _importedComments;
			set => _importedComments = value ?? new string[0];
		}

		public string this[int index]
		{
			get => _importedComments[index];
			set => _importedComments[index] = value;
		}
	}
}
