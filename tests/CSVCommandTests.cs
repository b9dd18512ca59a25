/*
 * Checks CSVCommand against small files written through CSVFileTest. It covers how SELECT turns
 * headers, quoting and comment lines into a table with the extra RowNumber, Comments and Rejection
 * columns, and how COUNT, INSERT and UPDATE read and rewrite the file. It also covers the sp_
 * procedures that describe the file, columns defined for an empty file, and the error for text
 * that doesn't parse.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using Xunit;

namespace Sage.Data.CSV.Tests
{
	public class CSVCommandTests : CSVFileTest
	{
		[Fact]
		public void SelectStarReadsAllRows()
		{
			// The input has a ';' comment line, a quoted value holding a comma and a blank line.
			// The comment is expected in the Comments of the row after it, and the blank line
			// yields no row.
			var table = Query(Connect("Name,City\n;a comment\nAnn,\"York, UK\"\n\nBob,Leeds\n"), "SELECT * FROM CSV_File");

			Assert.Equal("Data", table.TableName);
			Assert.Equal(new[] { "Name", "City", "RowNumber", "Comments", "Rejection" }, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal(new object[] { "Ann", "York, UK", 2, ";a comment\n", "" }, table.Rows[0].ItemArray);
			Assert.Equal(new object[] { "Bob", "Leeds", 3, "", "" }, table.Rows[1].ItemArray);
		}

		[Fact]
		public void HeaderlessAndSchemaFilesAreRead()
		{
			// With selfdefined=false the columns are named by position, so the first is "0". The
			// quotes and the leading space of " York" are expected to be dropped.
			var connection = Connect("\"Ann\", York\nBob,Leeds\n", ";selfdefined=false");
			var table = Query(connection, "SELECT * FROM CSV_File");
			Assert.Equal("0", table.Columns[0].ColumnName);
			Assert.Equal(new object[] { "Ann", "York", 0 }, table.Rows[0].ItemArray.Take(3));
			Assert.Equal("Bob", table.Rows[1]["0"]);

			// The schema file sits in the test's folder, so Dispose removes it too.
			string schema = Path.Combine(Folder, "schema.csv");
			File.WriteAllText(schema, "Name,City\n");
			connection.ChangeDatabase("filename=" + FileName + ";selfdefined=true;schema=" + schema);
			table = Query(connection, "SELECT * FROM CSV_File");
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("Ann", table.Rows[0]["Name"]);
			Assert.Equal("Leeds", table.Rows[1]["City"]);
			// The UPDATE names the table Data while the SELECTs say CSV_File. The rewritten file
			// keeps no header line, because the names come from the schema, and it separates
			// fields with ", ".
			Command(connection, "UPDATE Data SET City = 'Hull' WHERE Name = 'Bob'").ExecuteNonQuery();
			Assert.Equal(new[] { "Ann, York", "Bob, Hull" }, File.ReadAllLines(FileName));
		}

		[Fact]
		public void SelectGivesNamedColumnsInOrder()
		{
			var connection = Connect(People);
			// Columns come in the order the SELECT names them, not the file's order. A name the
			// file lacks, like Town, throws.
			var table = Query(connection, "SELECT City, Name FROM CSV_File");

			Assert.Equal(new[] { "City", "Name" }, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
			Assert.Equal(new object[] { "Leeds", "Bob" }, table.Rows[1].ItemArray);
			Assert.Throws<CSVCommandException>(() => Query(connection, "SELECT Town FROM CSV_File"));
		}

		[Fact]
		public void CountGivesNumberOfRows()
		{
			var command = Command(Connect(People), "SELECT COUNT(*) FROM CSV_File");
			int recordsAffected;

			// Execute and ExecuteScalar give the count as the number 3. After two Fill calls, the
			// Scalar table's first row holds it as the text "3".
			Assert.Equal(3, command.Execute(out recordsAffected));
			Assert.Equal(3, command.ExecuteScalar());
			var adapter = new CSVDataAdapter();
			adapter.SelectCommand = command;
			var dataSet = new DataSet();
			adapter.Fill(dataSet);
			adapter.Fill(dataSet);
			Assert.Equal("3", dataSet.Tables["Scalar"].Rows[0][0]);
		}

		[Fact]
		public void InsertTakesValuesFromParameters()
		{
			// The VALUES entries are parameter names, and each gets its value before
			// ExecuteNonQuery. The new row goes at the end, "Bath, UK" is quoted for its comma,
			// and the comment line is kept.
			using (var command = Command(Connect(People), "INSERT INTO CSV_File (Name, City) VALUES (Name, City)"))
			{
				((IDataParameter)command.Parameters["Name"]).Value = "Dee";
				((IDataParameter)command.Parameters["City"]).Value = "Bath, UK";
				command.ExecuteNonQuery();
			}

			Assert.Equal(new[] { "Name, City", ";a comment", "Ann, York", "Bob, Leeds", "Cy, Hull", "Dee, \"Bath, UK\"" }, File.ReadAllLines(FileName));
		}

		[Fact]
		public void UpdateChangesMatchedRowsAndWritesRejection()
		{
			// Setting Rejection doesn't change a field. It puts a ";REJECT: too old" line just
			// above Bob's row, and the other rows stay as they were.
			Command(Connect(People), "UPDATE Data SET City = 'Bath', Rejection = 'too old' WHERE Name = 'Bob'").ExecuteNonQuery();

			Assert.Equal(new[] { "Name, City", ";a comment", "Ann, York", ";REJECT: too old", "Bob, Bath", "Cy, Hull" }, File.ReadAllLines(FileName));
		}

		[Fact]
		public void QuotedValuesKeepTheirCaseWhenRepeated()
		{
			// The same lower-case literal appears twice, and both the new City and the rejection
			// line keep it lower-case.
			Command(Connect(People), "UPDATE CSV_File SET City = 'bath', Rejection = 'bath' WHERE Name = 'Bob'").ExecuteNonQuery();

			Assert.Equal(new[] { ";REJECT: bath", "Bob, bath" }, File.ReadAllLines(FileName).Skip(3).Take(2));
		}

		[Fact]
		public void StoredProceduresDescribeTheFile()
		{
			var connection = Connect(People);

			// sp_GetDataTableNames gives CSV_File, and sp_GetFieldDefinitions gives one row per
			// column, the three extra columns included. A name it doesn't know throws.
			Assert.Equal("CSV_File", Query(connection, "sp_GetDataTableNames").Rows[0][0]);
			var fields = Query(connection, "sp_GetFieldDefinitions");
			Assert.Equal(new[] { "Name", "City", "RowNumber", "Comments", "Rejection" }, fields.Rows.Cast<DataRow>().Select(row => row["Name"]));
			var exception = Assert.Throws<CSVCommandException>(() => Query(connection, "sp_DropFile"));
			Assert.StartsWith("Unsupported Stored Procedure", exception.Message);
		}

		[Fact]
		public void DefinedColumnsAreWrittenToNewFile()
		{
			// The file starts empty, so the header can only come from the columns given to
			// DefineCSVColumns.
			var connection = Connect("");
			connection.Open();
			var command = Command(connection, "INSERT INTO CSV_File (Name, City) VALUES (Name, City)");
			var columns = new DataTable();
			columns.Columns.Add("Name");
			columns.Columns.Add("City");
			command.DefineCSVColumns(columns);
			((IDataParameter)command.Parameters["Name"]).Value = "Ann";
			((IDataParameter)command.Parameters["City"]).Value = "York";
			command.ExecuteNonQuery();
			// The connection is opened again and disposed before the file is read back.
			connection.Open();
			connection.Dispose();

			Assert.Equal(new[] { "Name, City", "Ann, York" }, File.ReadAllLines(FileName));
		}

		[Fact]
		public void UnparsableCommandThrows()
		{
			// Misspelt keywords give the fixed message "Unable to parse query.".
			var exception = Assert.Throws<CSVCommandException>(() => Query(Connect(People), "SELEC Name FRM CSV_File"));
			Assert.Equal("Unable to parse query.", exception.Message);
		}
	}
}
