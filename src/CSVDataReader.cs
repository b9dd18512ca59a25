using System;
using System.Data;

namespace Sage.Data.CSV
{
	/// <summary>
	/// Reads the results of a CSVCommand, one result set a table. The framework's DataTableReader does
	/// the reading.
	/// </summary>
	public class CSVDataReader : IDataReader
	{
		private DataTableReader _reader;
		private int _recordsAffected;

		/// <param name="results">The command's results; null, as for a count, an insert or an update, gives no rows.</param>
		/// <param name="recordsAffected">The number that RecordsAffected gives.</param>
		/// <param name="connection">The command's connection. Execute has closed it already, and the
		/// results are held in memory, so the reader needs nothing of it.</param>
		public void Fill(DataSet results, int recordsAffected, CSVConnection connection)
		{
			_reader = (results != null) ? results.CreateDataReader() : new DataTable().CreateDataReader();
			_recordsAffected = recordsAffected;
		}

		#region IDataReader Members

		public void Close() { _reader.Close(); }

		public int Depth { get { return _reader.Depth; } }

		public DataTable GetSchemaTable() { return _reader.GetSchemaTable(); }

		public bool IsClosed { get { return _reader.IsClosed; } }

		public bool NextResult() { return _reader.NextResult(); }

		public bool Read() { return _reader.Read(); }

		public int RecordsAffected { get { return _recordsAffected; } }

		#endregion

		#region IDataRecord Members

		public int FieldCount { get { return _reader.FieldCount; } }

		public object this[string name] { get { return _reader[name]; } }

		public object this[int i] { get { return _reader[i]; } }

		public bool GetBoolean(int i) { return _reader.GetBoolean(i); }

		public byte GetByte(int i) { return _reader.GetByte(i); }

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }

		public char GetChar(int i) { return _reader.GetChar(i); }

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }

		public IDataReader GetData(int i) { return _reader.GetData(i); }

		public string GetDataTypeName(int i) { return _reader.GetDataTypeName(i); }

		public DateTime GetDateTime(int i) { return _reader.GetDateTime(i); }

		public decimal GetDecimal(int i) { return _reader.GetDecimal(i); }

		public double GetDouble(int i) { return _reader.GetDouble(i); }

		public Type GetFieldType(int i) { return _reader.GetFieldType(i); }

		public float GetFloat(int i) { return _reader.GetFloat(i); }

		public Guid GetGuid(int i) { return _reader.GetGuid(i); }

		public short GetInt16(int i) { return _reader.GetInt16(i); }

		public int GetInt32(int i) { return _reader.GetInt32(i); }

		public long GetInt64(int i) { return _reader.GetInt64(i); }

		public string GetName(int i) { return _reader.GetName(i); }

		public int GetOrdinal(string name) { return _reader.GetOrdinal(name); }

		public string GetString(int i) { return _reader.GetString(i); }

		public object GetValue(int i) { return _reader.GetValue(i); }

		public int GetValues(object[] values) { return _reader.GetValues(values); }

		public bool IsDBNull(int i) { return _reader.IsDBNull(i); }

		#endregion

		#region IDisposable Members

		public void Dispose() { _reader.Dispose(); }

		#endregion
	}
}
