using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// The column names of a reader, by ordinal; names compare without regard to case.
	/// </summary>
	internal class OrdinalNameLookup
	{
		string [] names;

		public OrdinalNameLookup (SqlCeDataReader reader)
		{
			names = new string [reader.FieldCount];
			for (int i = 0; i < names.Length; i++)
				names [i] = reader.GetName (i);
		}

		public int GetIndex (string name)
		{
			for (int i = 0; i < names.Length; i++) {
				if (String.Equals (names [i], name, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		public string GetName (int index)
		{
			return names [index];
		}
	}
}
