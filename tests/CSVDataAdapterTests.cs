/*
 * Checks CSVDataAdapter. Update inserts added rows through InsertCommand, and Fill puts the
 * select's table into the caller's DataSet.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using Xunit;

namespace Sage.Data.CSV.Tests
{
	public class CSVDataAdapterTests : CSVFileTest
	{
		[Fact]
		public void UpdateInsertsEveryRow()
		{
			var rows = new DataTable();
			rows.Columns.Add("Name");
			rows.Columns.Add("City");
			rows.Rows.Add("Dee", "Bath");
			rows.Rows.Add("Eve", "Ely");
			var dataSet = new DataSet();
			dataSet.Tables.Add(rows);
			var connection = Connect(People);
			var adapter = new CSVDataAdapter();
			adapter.InsertCommand = Command(connection, "INSERT INTO CSV_File (Name, City) VALUES (Name, City)");
			adapter.Update(dataSet);
			// Update runs twice, yet Dee and Eve each appear only once in the file.
			adapter.Update(dataSet);

			Assert.Equal(new[] { "Name, City", ";a comment", "Ann, York", "Bob, Leeds", "Cy, Hull", "Dee, Bath", "Eve, Ely" }, File.ReadAllLines(FileName));

			// Rows that Fill gives, and rows deleted since, are not inserted.
			adapter.SelectCommand = Command(connection, "SELECT Name, City FROM CSV_File");
			dataSet = new DataSet();
			adapter.Fill(dataSet);
			dataSet.Tables[0].Rows[0].Delete();
			dataSet.Tables[0].Rows.Add("Fay", "Hove");
			adapter.Update(dataSet);
			// The first six lines are the header, the comment, Ann, Bob, Cy and Dee. So the lines
			// from Eve on show that Fay is the only new row.
			Assert.Equal(new[] { "Eve, Ely", "Fay, Hove" }, File.ReadAllLines(FileName).Skip(6));
		}

		[Fact]
		public void FillReplacesTheCallersTableOfThatName()
		{
			var dataSet = new DataSet();
			// The caller's empty Data table is to be replaced by the filled one, and Mine is to be
			// left alone.
			dataSet.Tables.Add("Data");
			dataSet.Tables.Add("Mine");
			var command = Command(Connect(People), "SELECT * FROM CSV_File");
			var adapter = new CSVDataAdapter();
			adapter.SelectCommand = command;
			adapter.Fill(dataSet);

			Assert.Equal(3, dataSet.Tables["Data"].Rows.Count);
			Assert.Equal("Cy", dataSet.Tables["Data"].Rows[2]["Name"]);
			Assert.NotNull(dataSet.Tables["Mine"]);
			// ExecuteScalar on SELECT * gives the first field of the first row.
			Assert.Equal("Ann", command.ExecuteScalar());
		}
	}
}
