using System;
using System.Collections;
using System.Data;

namespace Sage.Data.CSV
{
	/// <summary>
	/// The parameters of a CSVCommand, found by name without regard to case, since the command text
	/// reaches Insert upper-cased.
	/// </summary>
	public class CSVParameterCollection : ArrayList, IDataParameterCollection
	{
		#region IDataParameterCollection Members

		/// <summary>
		/// The parameter of that name; where there is none, a new one of that name is added.
		/// </summary>
		public IDataParameter this[string parameterName]
		{
			get
			{
				int index = IndexOf(parameterName);
				if (index < 0)
				{
					index = Add(new CSVParameter { ParameterName = parameterName });
				}
				return (IDataParameter)this[index];
			}
			set
			{
				int index = IndexOf(parameterName);
				if (index < 0)
				{
					Add(value);
				}
				else
				{
					this[index] = value;
				}
			}
		}

		object IDataParameterCollection.this[string parameterName]
		{
			get { return this[parameterName]; }
			set { this[parameterName] = (IDataParameter)value; }
		}

		public bool Contains(string parameterName)
		{
			return IndexOf(parameterName) >= 0;
		}

		public int IndexOf(string parameterName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (string.Equals(((IDataParameter)this[i]).ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		public void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}

		#endregion
	}
}
