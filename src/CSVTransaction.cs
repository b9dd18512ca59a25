using System;
using System.Data;
using System.IO;

namespace Sage.Data.CSV
{
	/// <summary>
	/// A transaction over the CSV file. Every command that writes rewrites the whole file, so the
	/// transaction keeps the file's content as it stood at the start and writes it back on Rollback.
	/// </summary>
	public class CSVTransaction : IDbTransaction
	{
		private CSVConnection _connection;
		private byte[] _content;

		public void BeginTransaction(CSVConnection connection)
		{
			_connection = connection;
			_connection.Open();
			var fs = _connection.CSVData;
			fs.Position = 0;
			var content = new MemoryStream();
			fs.CopyTo(content);
			_content = content.ToArray();
			_connection.Close();
		}

		#region IDbTransaction Members

		/// <summary>
		/// Keeps what the commands wrote since the transaction began.
		/// </summary>
		public void Commit()
		{
			_content = null;
		}

		/// <summary>
		/// Writes the file back as it was when the transaction began.
		/// </summary>
		public void Rollback()
		{
			if (_content == null)
				throw new CSVCommandException("The transaction has already ended.");

			_connection.Open();
			var fs = _connection.CSVData;
			fs.Position = 0;
			fs.SetLength(0);
			fs.Write(_content, 0, _content.Length);
			_connection.Close();
			_content = null;
		}

		public IDbConnection Connection
		{
			get { return _connection; }
		}

		public IsolationLevel IsolationLevel
		{
			get { return IsolationLevel.Unspecified; }
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			_content = null;
		}

		#endregion
	}
}
