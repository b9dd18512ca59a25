using System;
using System.Data;

namespace Sage.Data.CSV
{
	/// <summary>
	/// A named value that a command reads by name, such as an INSERT's VALUES entry.
	/// </summary>
	public class CSVParameter : IDataParameter
	{
		#region IDataParameter Members

		public DbType DbType { get; set; }

		public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public bool IsNullable
		{
			get { return true; }
		}

		public string ParameterName { get; set; }

		public string SourceColumn { get; set; }

		public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		public object Value { get; set; }

		#endregion
	}
}
