using System;
using System.Data;
using System.ComponentModel;
using System.IO;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using Sage.Data.CRE;
using Sage.AOF;
using Sage.Data.AOF;

namespace Sage.Data.CSV
{
	/// <summary>
	/// Summary description for CSVCommand.
	/// </summary>
	[ToolboxItem(false), DesignTimeVisible(false)]
	public class CSVCommand : Component, IDbCommand, IDisposable
	{
		private CommandType _commandType = CommandType.Text;
		private string _commandText;
		private CSVConnection _connection;
		private CSVParameterCollection _dataParameterCollection = new CSVParameterCollection();
		/// <summary>
		/// Counts non-blank lines read in Step 2, comment lines included. A header line from Step 1
		/// is not counted.
		/// </summary>
		private int _rowNumber;
		private DataSet _results;
		private DataSet _tableNames;

		private void sp_GetDataTableNames()
		{
			//If the resultset variable is not null just return it
			if (_tableNames != null) return;

			//Build the Result set
			_tableNames = new DataSet("TableNames");
			_tableNames.Tables.Add(new DataTable("TableNames"));
			_tableNames.Tables[0].Columns.Add(new DataColumn("TableNames", typeof(string)));

			DataRow dataRowMeta = _tableNames.Tables[0].NewRow();
			dataRowMeta[0] = "CSV_File";
			_tableNames.Tables[0].Rows.Add(dataRowMeta);
			
		}
		private const string COMMENTS = "Comments";
		private const string REJECT = "Rejection"; 
		private const string ROWNUMBER = "RowNumber";

		private void ReadAll()
		{
			// Splits on commas outside double quotes: a comma splits only when an even number of
			// quotes follows it to the end of the line. For example, a,"b,c",d gives a / "b,c" /
			// d. The quotes stay on the field until UnquoteField removes them.
			Regex commaOutsideQuotes = new Regex(@",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))");

			
			//If the resultset variable is already populated just return it
			if (_results != null)
				return;

			//Get File Schema if exists
			DataTable tableSchema = _connection.Schema;
			FileStream fs = _connection.CSVData;
			StreamReader sr = new StreamReader(fs);
			string contents;
			string comments = string.Empty;
			// With a schema file, Step 1 is skipped, so every non-blank line of the data file is
			// loaded as data, including a header line if the file has one.
			if (tableSchema == null)
			{
				tableSchema = new DataTable("Data");
				//Step 1 - Get a List of columns from the first row of the csv file.
				//The first row may not always contain the columns for the result set.
				//The first row might only be commented lines, which is why we loop untill we
				//fund the first row.
				while (!sr.EndOfStream)
				{
					contents = sr.ReadLine();
					if (contents.Trim() != string.Empty)
					{
						//Check for Comments which start with the semi-colon
						if (contents.StartsWith(";"))
						{
							comments += contents + "\n";
						}
						else
						{
							//Check to see if the file is self defined
							if (_connection.SelfDefined)
							{
								// An empty name, such as the middle of "a,,b", throws rather than
								// making an unnamed column.
								string[] colnames = commaOutsideQuotes.Split(contents);

								foreach (string colname in colnames)
								{
									if (colname.Length > 0)
									{	
										tableSchema.Columns.Add(new DataColumn(colname.Trim())); 
									}
									else
									{	
										throw new CSVCommandException("Invalid Column Name in CSV file."); 
									}
								}

								//Add any default columns
								tableSchema.Columns.Add(new DataColumn(ROWNUMBER, typeof(int)));
								tableSchema.Columns.Add(new DataColumn(COMMENTS, typeof(string)));
								tableSchema.Columns.Add(new DataColumn(REJECT, typeof(string)));
								// RowNumber, Comments and Rejection must stay the last three
								// columns. Step 2 and WriteCSVFile treat everything before them as
								// data by using Columns.Count - 3.
								break;
							}
							else
							{
								//Get values from comma delimited list
								string[] vals = commaOutsideQuotes.Split(contents);
								int columnCnt = vals.Length;
								//Create dataset schema and Load values into first data row.
								for (int colNumber = 0; colNumber < columnCnt;  colNumber++)
								{
									// Without a header, columns are named "0", "1", ... and this
									// first line becomes the first data row.
									tableSchema.Columns.Add(new DataColumn(colNumber.ToString()));
								}

								//Add any default columns
								tableSchema.Columns.Add(new DataColumn(ROWNUMBER, typeof(int)));
								tableSchema.Columns.Add(new DataColumn(COMMENTS, typeof(string)));
								tableSchema.Columns.Add(new DataColumn(REJECT, typeof(string)));

								DataRow dataRow = tableSchema.NewRow();
								for (int i = 0; i < columnCnt; i++)
								{
									dataRow[i] = UnquoteField(vals[i]);
								}
								// This row gets RowNumber 0, since the counter has not advanced
								// yet. Its Rejection is left unset.
								dataRow[columnCnt] = _rowNumber;
								dataRow[columnCnt + 1] = comments;
								comments = string.Empty;
								tableSchema.Rows.Add(dataRow);
								break;
							}
						}
					}
				}
			}

			//STEP 2 Load the csv data
			while (!sr.EndOfStream)
			{
				contents = sr.ReadLine();
				if (contents.Trim() != string.Empty)
				{
					// Comment lines advance the counter too. After a header, the lines comment
					// then data give the data row RowNumber 2.
					_rowNumber++;
					if (contents.StartsWith(";"))
					{
						comments += contents + "\n";
					}
					else
					{
						string[] vals = commaOutsideQuotes.Split(contents);
						DataRow dataRow = tableSchema.NewRow();
						dataRow[ROWNUMBER] = _rowNumber;
						// Pending comment lines attach to the next data row. Comments after the
						// last data row belong to no row and are not written back.
						dataRow[COMMENTS] = comments;
						dataRow[REJECT] = string.Empty; //Clear Reject Value
						comments = string.Empty;
						
						// Extra fields are dropped and missing fields stay DBNull. The limit also
						// keeps values out of the three trailing columns.
						for (int colNumber = 0; colNumber < Math.Min(vals.Length, tableSchema.Columns.Count - 3);  colNumber++)
						{
							dataRow[colNumber] = UnquoteField(vals[colNumber]);
						}
						tableSchema.Rows.Add(dataRow);
					}
				}				
			}

			//STEP 3  Create a new DataSet with the resulting data
			_results = new DataSet("Import");
			// The table is named "Data" in both paths, and ReadCount looks it up by that name.
			_results.Tables.Add(tableSchema);
		}
		

		/// <summary>
		/// Trims a field as split from a line. Only fully quoted fields are unwrapped, with doubled
		/// quotes collapsed: "say ""hi""" becomes say "hi".
		/// </summary>
		private static string UnquoteField(string field)
		{
			string item = field.Trim();
			if ((item.StartsWith("\"")) && (item.EndsWith("\"")))
			{
				item = item.Substring(1, item.Length - 2);
				item = item.Replace("\"\"", "\"");
			}
			return item;
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the cached rows that later inserts and updates
		/// write back.
		/// </summary>
		private DataSet SelectAll()
		{
			return _results.Copy();
		}

		private DataSet Select(StringCollection straColumns)
		{
			return Select(straColumns, _results.Tables[0]);
		}

		/// <summary>
		/// Each selected column is moved out of a copy of the source, so the result follows the
		/// select list's order. Naming a column twice throws, because the second lookup no longer
		/// finds it.
		/// </summary>
		private DataSet Select(StringCollection straColumns, DataTable dtSource)
		{
            var tabResults = new DataTable("Results");
            var tabSource = dtSource.Copy();
			foreach (string strColumn in straColumns)
			{
				if (!tabSource.Columns.Contains(strColumn))
					throw new CSVCommandException("Invalid Column in SELECT statement:  " + strColumn);
				
				var columnTemp = tabSource.Columns[strColumn];
				tabSource.Columns.Remove(strColumn);
				tabResults.Columns.Add(columnTemp);
			}
			// Values are copied by column name from the original rows, not from the copy.
			foreach (DataRow dataRow in dtSource.Rows)
			{
				var dataRowTemp = tabResults.NewRow();
				foreach (DataColumn columnTemp in tabResults.Columns)
				{
					dataRowTemp[columnTemp.ColumnName] = dataRow[columnTemp.ColumnName];
				}
				tabResults.Rows.Add(dataRowTemp);
			}

			// Results need a data set
            var dsTemp = new DataSet();
			dsTemp.Tables.Add(tabResults);
			return dsTemp;
		}

		/// <summary>
		/// Counts every loaded row; nothing here filters them.
		/// </summary>
		private int ReadCount()
		{
			ReadAll();
			return (_results.Tables["Data"].Rows.Count);
		}

		/// <summary>
		/// FieldNames and FieldValues pair by index. Each value is read from the parameter whose
		/// name is the matching FieldValues entry.
		/// </summary>
		private object Insert(StoredProcedure sp)
		{
			//Create the new row
			var dataRowTemp = _results.Tables[0].NewRow();

			//Load new row with the parameter values
			for (int x = 0; x < sp.FieldNames.Count; x++)
			{
				dataRowTemp[sp.FieldNames[x].ToString()] = _dataParameterCollection[sp.FieldValues[x].ToString()].Value;

			}
			_results.Tables[0].Rows.Add(dataRowTemp);
			// Every insert rewrites the whole file.
			WriteCSVFile();
			return true;
									
		}

		/// <summary>
		/// The file is rewritten even when no row matched or more than one table was named.
		/// </summary>
		private bool Update(StoredProcedure sp)
		{
			//This only works if there is only one table
			if (sp.TableNames.Count == 1)
			{
				// WhereClause is applied as a DataTable.Select filter expression. The one table is
				// used whatever name the statement gives it, as Select and Insert do.
				var dataRows = _results.Tables[0].Select(sp.WhereClause);
				foreach (var dataRowTemp in dataRows)
				{
					for (int x = 0; x < sp.FieldNames.Count; x++)
					{
						dataRowTemp[_results.Tables[0].Columns[sp.FieldNames[x].ToString()].Ordinal] = sp.FieldValues[x];
					}
				}
			}
			WriteCSVFile();
			return true;
		}

		private void WriteCSVFile()
		{
			// Open does nothing if the connection is already open, as it is when called from
			// Execute.
			_connection.Open();
			var fs = _connection.CSVData;
			fs.Position = 0;
			// Truncating keeps a shorter rewrite from leaving old bytes at the end.
			fs.SetLength(0);
			var sw = new StreamWriter(fs);

			string output = string.Empty;
			//Write the the Header Row with the Columns in the dataset for a self defined CSV file.
			//With a schema file the columns are named there, and every line here is read as data.
			if (_connection.SelfDefined && _connection.Schema == null)
			{
				foreach (DataColumn column in _results.Tables[0].Columns)
				{
					if ((column.ColumnName != COMMENTS) && (column.ColumnName != ROWNUMBER) && (column.ColumnName != REJECT))
					{
						// Fields are joined with ", ". The leading space is trimmed off again on
						// read.
						output += ", " + column.ColumnName;
					}
				}

				//Remove leading ', '
				output = output.Substring(2);
				sw.WriteLine(output);
			}
			foreach (DataRow row in _results.Tables[0].Rows)
			{
				//Write Out Comments
				if (row[COMMENTS].ToString() != string.Empty)
				{
					string comments = row[COMMENTS].ToString();
					//Remove Leading and Trailing Single Quotes
					if ((comments.StartsWith("'")) && (comments.EndsWith("'")))
						comments = comments.Substring(1, comments.Length - 2);

					//Remove trailing /n
					if (comments.EndsWith("\n"))
						comments = comments.Substring(0, comments.Length - 1);

					var commentlines =  comments.Split('\n');
					for (int i = 0; i < commentlines.Length; i++)
					{
						// A ";" is added where missing so each line reads back as a comment.
						if (!commentlines[i].StartsWith(";"))
							commentlines[i] = ";" + commentlines[i];

						sw.WriteLine(commentlines[i]);
					}
				 }

				//Write Out Reject Comments
				if (row[REJECT].ToString() != string.Empty)
				{
					string rejects = row[REJECT].ToString();
					//Remove Leading and Trailing Single Quotes
					if ((rejects.StartsWith("'")) && (rejects.EndsWith("'")))
						rejects = rejects.Substring(1, rejects.Length - 2);

					//Remove trailing /n
					if (rejects.EndsWith("\n"))
						rejects = rejects.Substring(0, rejects.Length - 1);

                    var rejectsplit = rejects.Split('\n');
					for (int i = 0; i < rejectsplit.Length; i++)
					{
						// Rejections are written as ";REJECT: " comment lines. On the next read
						// they return in Comments, not Rejection.
						sw.WriteLine(";REJECT: " + rejectsplit[i]);
					}
				}

				//Build the data row
				output = string.Empty;
				// Only the columns before the trailing three are written as data.
				for (int x = 0; x < _results.Tables[0].Columns.Count - 3; x++)
				{
					string item = row[x].ToString().Trim();
					//Remove Leading and Trailing Single Quotes
					if ((item.StartsWith("'")) && (item.EndsWith("'")))
						item = item.Substring(1, item.Length - 2);

					// A field holding a comma or a double quote is written in double quotes, with its
					// quotes doubled, so it reads back whole.
					if (item.IndexOfAny(new[] { ',', '"' }) >= 0)
						item = "\"" + item.Replace("\"", "\"\"") + "\"";

					output += ", " + item;
				}

				//Remove leading ', '
				output = output.Substring(2);

				//Write out Data row 
				sw.WriteLine(output);
			}
			sw.Flush();
			sw.Close();
			_connection.Close();
		}


		private DataSet sp_GetFieldDefinitions()
		{
			// Every column is listed here, including the three trailing ones.
			if (_results == null) ReadAll();

            var tabTemp = new DataTable("CSVFile");
			tabTemp.Columns.Add(new DataColumn("Name", typeof(string)));
			tabTemp.Columns.Add(new DataColumn("DataType", typeof(string)));


			//Add a row for each column
			foreach (DataColumn column in _results.Tables[0].Columns)
			{
				var dataRowTemp = tabTemp.NewRow();
				dataRowTemp["Name"] = column.ColumnName;

				//Defaulting to string because .NET will try to read a column of all numbers as a float.
				dataRowTemp["DataType"] = "string";
				tabTemp.Rows.Add(dataRowTemp);
			}
	
            var dsTemp = new DataSet("FieldDefinitions");
            dsTemp.Tables.Add(tabTemp);
			return dsTemp;
		}

		/// <param name="recordsAffected"></param>
		/// <returns>The results of the SQL statement</returns>
		public object Execute(out int recordsAffected)
		{
			// Never changed afterwards, so callers always see 0 records affected.
			recordsAffected = 0;

			//Connect
			Connection.Open();
			ReadAll(); 

			object results;

			//Test for suported Stored Procedures
			string sql = CommandText.ToUpper();
			// Stored procedure names are matched against the whole upper-cased command text.
			if (sql.StartsWith("SP_"))
			{
				switch (sql)
				{
					case ("SP_GETDATATABLENAMES"):
						sp_GetDataTableNames();
						results = _tableNames;
						break;

					case ("SP_GETFIELDDEFINITIONS"):
						results = sp_GetFieldDefinitions();
						break;
					default:
						throw new CSVCommandException("Unsupported Stored Procedure: " + sql);
				}
			}
			else
			{ 
				//Prepare the SQL Statement
				//Make all keywords to upper case, but ignore the values within single quotes.
				//Create the collection to store the matches

				var regexp = new Regex(@"'[^']*'");

				//Save all the matches
				var matches = regexp.Matches(CommandText);


				//Force text to Upper Case
				string query = CommandText.ToUpper();

				//Loop through all of the matches replacing the value back into the query.
				foreach (Match match in matches)
				{
					// The match's index in CommandText is used in the upper-cased copy. This relies on
					// ToUpper keeping the length unchanged.
					int iStart = match.Index;
					int iLength = match.Length;
					query = query.Remove(iStart,iLength );
					query = query.Insert(iStart, match.Value);
				}

				//Wrap the whole thing in a procedure because the CreateProcedure uses the ".Format" feature with no way to
				//escape the existing "{}" which is appearing in the where clause.
				query = "CREATE PROCEDURE foo () AS " + query;

                var controller = new xSQLController();
                var declarations = controller.Parse(query);
                var storedProcedure = (StoredProcedure) declarations[0];

				switch (storedProcedure.TypeOfQuery)
				{
					case (StoredProcedure.QueryType.Select):
						// Only the first select field is checked for "*".
						if (storedProcedure.SelectFields[0] == "*")
						{
							results = SelectAll();
						}
						else
						{
							switch (storedProcedure.Aggregate)
							{
								case StoredProcedure.AggregateFunction.Count:
                                    // COUNT yields an int, not a DataSet, so ExecuteReader fills
                                    // its reader with null for it.
                                    results = ReadCount();
									break;
								case StoredProcedure.AggregateFunction.NONE:
									results = Select(storedProcedure.SelectFields);
									break;
								default:
									throw new CSVCommandException("Unsupported aggregate function: " + storedProcedure.Aggregate);
							}
						}
						break;

					case (StoredProcedure.QueryType.Insert):
						results = Insert(storedProcedure);
						break;

					case (StoredProcedure.QueryType.Update):
						results = Update(storedProcedure);
						break;

					case (StoredProcedure.QueryType.Unknown):
						throw new CSVCommandException("Unable to parse query.");
						
					default:
						results = null;
						break;
				}
			}

			//Disconnect
			Connection.Close();
			return results;
		}


		#region IDbCommand Members

		public void Initialize(CSVConnection connection)
		{
			_connection = connection;
		}

		/// <param name="dtColumns">Format of the columns to be defined for the CSV file.</param>
		public void DefineCSVColumns(DataTable dtColumns)
		{
			if (_results == null) ReadAll();

			// Columns can only be defined when the loaded table has none, as with an empty file
			// that has no schema.
			if (_results.Tables[0].Columns.Count > 0)
				throw new CSVCommandException("Columns are already defined for this CSV file.");

			foreach (DataColumn column in dtColumns.Columns)
			{
				_results.Tables[0].Columns.Add(new DataColumn(column.ColumnName, column.DataType, column.Expression));
			}
			if (!_results.Tables[0].Columns.Contains(ROWNUMBER)) 
			{ 
				_results.Tables[0].Columns.Add(new DataColumn(ROWNUMBER, typeof(string))); 
			}
			if (!_results.Tables[0].Columns.Contains(COMMENTS)) 
			{ 
				_results.Tables[0].Columns.Add(new DataColumn(COMMENTS, typeof(string))); 
			}
			if (!_results.Tables[0].Columns.Contains(REJECT)) 
			{ 
				_results.Tables[0].Columns.Add(new DataColumn(REJECT, typeof(string))); 
			}
		}

		public void Cancel()
		{
			throw new CSVCommandException("The method or operation is not implemented.");
		}

		public string CommandText
		{
			get { return _commandText; }
			set { _commandText = value; }
		}

		public int CommandTimeout
		{
			get { return 0;}
			set { /* we really don't care since we don't support it anyway */ }
		}

		public CommandType CommandType
		{
			get { return _commandType;}
			set 
			{ 
				// Execute never reads CommandType; it chooses the action from the command text.
				if (value == CommandType.Text || value == CommandType.StoredProcedure)
				{
					_commandType = value;
				}
				else
				{
					throw new CSVCommandException("Command Type " + value.ToString() + " is not supported by CSVCommand.");
				}  
			}
		}

		public IDbConnection Connection
		{
			get { return _connection;}
			set 
			{ 
				if (value is CSVConnection)
				{
					_connection = value as CSVConnection;
				}
				else
				{
					throw new CSVCommandException("Connection is not a valid type.  This command object cannot use this type of connection.");
				}  
			}	
		}

		public IDbDataParameter CreateParameter()
		{
			throw new CSVCommandException("No query for CSV takes parameters.");
		}

		public int ExecuteNonQuery()
		{
			if (_connection == null)
				throw new CSVCommandException("invalid connection.");

			int rows = 0;
			
			//this will execute insert/update commands.
			Execute(out rows);
			return rows;
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			return ExecuteReader();
		}

		public IDataReader ExecuteReader()
		{
			if (_connection == null)
				throw new CSVCommandException("invalid connection.");

			var fullResults = new CSVDataReader();

			int recordsAffected = 0;
			var results = Execute(out recordsAffected);
			// Counts, insert/update flags and null results all reach the reader as a null DataSet.
			if (results is DataSet)
			{
				fullResults.Fill((DataSet)results, recordsAffected, _connection);
			}
			else
			{
				fullResults.Fill(null, recordsAffected, _connection);
			}

			return fullResults;
		}

		public object ExecuteScalar()
		{
			if (_connection == null)
				throw new CSVCommandException("invalid connection.");

			int recordsAffected = 0;

			var results = Execute(out recordsAffected);
			var ds = results as DataSet;
			if (ds == null)
				return results;
			if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
			{
				return ds.Tables[0].Rows[0][0];
			}
			else
			{
				return null;
			}
		}

		public IDataParameterCollection Parameters
		{
			get { return _dataParameterCollection; }
		}

		public void Prepare()
		{
			//do nothing
		}

		public IDbTransaction Transaction
		{
			get {return null;}
			set {/* not supporting it */}
		}

		public UpdateRowSource UpdatedRowSource
		{
			get { return System.Data.UpdateRowSource.None;}
			set 
			{ 
				if (value != UpdateRowSource.None)
					throw new CSVCommandException("The method or operation is not implemented.");
			}
		}



		#endregion


		#region IDisposable Members

		void IDisposable.Dispose()
		{
			base.Dispose();
		}
		#endregion
	}
}
