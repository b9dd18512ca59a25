/*
 * Checks that CSVDataReader steps through a SELECT's rows and reads fields by position and by
 * name.
 */
using System;

using Xunit;

namespace Sage.Data.CSV.Tests
{
	public class CSVDataReaderTests : CSVFileTest
	{
		[Fact]
		public void ReaderGivesEachRowByIndexAndName()
		{
			var connection = Connect(People);
			var reader = Command(connection, "SELECT Name, City FROM CSV_File").ExecuteReader();

			Assert.True(reader.Read());
			Assert.Equal("Ann", reader[0]);
			Assert.Equal("York", reader["City"]);
			Assert.True(reader.Read());
			Assert.Equal("Bob", reader.GetString(0));
			// Name lookup ignores case, so "city" finds City.
			Assert.Equal("Leeds", reader["city"]);
			Assert.True(reader.Read());
			Assert.False(reader.Read());
			Assert.False(reader.NextResult());
			// A COUNT gives the reader no rows.
			Assert.False(Command(connection, "SELECT COUNT(*) FROM CSV_File").ExecuteReader().Read());
		}
	}
}
