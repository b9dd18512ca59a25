/*
 * Base for the CSV tests. It gives each test instance a new temporary folder and a people.csv
 * inside it, and helpers to connect, make commands and run queries.
 */
using System;
using System.Data;
using System.IO;

namespace Sage.Data.CSV.Tests
{
	/// <summary>
	/// Gives each test a folder of its own, with the CSV file it writes there.
	/// </summary>
	public abstract class CSVFileTest : IDisposable
	{
		protected const string People = "Name,City\n;a comment\nAnn,York\nBob,Leeds\nCy,Hull\n";
		/// <summary>
		/// CreateTempSubdirectory makes a new uniquely named folder, and xUnit builds a new
		/// instance for each test, so no two tests share a file.
		/// </summary>
		protected readonly string Folder = Directory.CreateTempSubdirectory("csv").FullName;

		protected string FileName
		{
			get { return Path.Combine(Folder, "people.csv"); }
		}

		protected CSVConnection Connect(string contents, string options = "")
		{
			File.WriteAllText(FileName, contents);
			var connection = new CSVConnection();
			// Options are appended straight after the file name, so they must begin with ';'.
			connection.ConnectionString = "filename=" + FileName + options;
			return connection;
		}

		protected static CSVCommand Command(CSVConnection connection, string text)
		{
			var command = (CSVCommand)connection.CreateCommand();
			command.CommandText = text;
			return command;
		}

		protected static DataTable Query(CSVConnection connection, string text)
		{
			int recordsAffected;
			// Only for commands whose Execute returns a DataSet. A COUNT returns a number, and
			// this cast would throw.
			return ((DataSet)Command(connection, text).Execute(out recordsAffected)).Tables[0];
		}

		public void Dispose()
		{
			// Deletes recursively, so schema files written next to people.csv go as well.
			Directory.Delete(Folder, true);
		}
	}
}
