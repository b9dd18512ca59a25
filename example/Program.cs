/*
 * Runs one command on a CSV file from the command line and prints what it returns. The arguments
 * give the connection string, the command text and named parameters. A CSVDataAdapter fills a
 * DataSet using the command as its select command. Each table prints as a line of column names,
 * then one comma-joined line per row. A CSVCommandException prints its message and gives exit code
 * 1.
 */
using System;
using System.Data;
using System.Linq;

using Sage.Data.CSV;

namespace Sage.Data.CSV.Example
{
	/// <summary>
	/// Runs one command on a CSV file and prints the tables it gives:
	/// example "&lt;connection string&gt;" "&lt;command text&gt;" [NAME=VALUE ...]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var connection = new CSVConnection();
			connection.ConnectionString = args[0];
			var command = connection.CreateCommand();
			command.CommandText = args[1];
			foreach (string parameter in args.Skip(2))
			{
				// Only the first '=' splits, so "Note=a=b" sets parameter Note to "a=b".
				int equals = parameter.IndexOf('=');
				((IDataParameter)command.Parameters[parameter.Substring(0, equals)]).Value = parameter.Substring(equals + 1);
			}

			var adapter = new CSVDataAdapter();
			adapter.SelectCommand = command;
			var dataSet = new DataSet();
			try
			{
				adapter.Fill(dataSet);
			}
			catch (CSVCommandException exc)
			{
				Console.WriteLine(exc.Message);
				return 1;
			}

			foreach (DataTable table in dataSet.Tables)
			{
				Console.WriteLine(string.Join(", ", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
				foreach (DataRow row in table.Rows)
				{
					Console.WriteLine(string.Join(", ", row.ItemArray));
				}
			}
			return 0;
		}
	}
}
