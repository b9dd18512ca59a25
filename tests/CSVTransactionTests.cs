/*
 * Checks that Rollback restores the file exactly and that Commit keeps the update.
 */
using System;
using System.IO;

using Xunit;

namespace Sage.Data.CSV.Tests
{
	public class CSVTransactionTests : CSVFileTest
	{
		private const string Update = "UPDATE Data SET City = 'Bath' WHERE Name = 'Bob'";

		[Fact]
		public void RollbackRestoresFileAndCommitKeepsUpdate()
		{
			var connection = Connect(People);
			var transaction = connection.BeginTransaction();
			Command(connection, Update).ExecuteNonQuery();
			transaction.Rollback();
			// The exact original text comes back, with its header and no ", " separators.
			Assert.Equal(People, File.ReadAllText(FileName));

			transaction = connection.BeginTransaction();
			Command(connection, Update).ExecuteNonQuery();
			transaction.Commit();
			Assert.Contains("Bob, Bath", File.ReadAllLines(FileName));
			// After Commit the transaction has ended, so Rollback throws.
			Assert.Throws<CSVCommandException>(() => transaction.Rollback());
		}
	}
}
