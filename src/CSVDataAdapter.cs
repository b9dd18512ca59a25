using System;
using System.Data;
using System.Data.Common;


namespace Sage.Data.CSV
{
	/// <summary>
	/// Summary description for DataAdapter.
	/// </summary>
	public class CSVDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter
	{

		private CSVCommand _selectCommand;
		private CSVCommand _insertCommand;
		private CSVCommand _deleteCommand;
		private CSVCommand _updateCommand;

		#region IDataAdapter Members

		public int Fill(DataSet dataSet)
		{
			if (_selectCommand == null)
				throw new System.ApplicationException("Command Not initialized");
			if (_selectCommand.Connection == null)
				throw new System.ApplicationException("Connection Not initialized");

			int recordsAffected = 0;
			object results = _selectCommand.Execute(out recordsAffected);

			//If the return results could potentially return multiple 
			//tables like in the case of a stored procedure, loop thru each table and 
			//add it to the working sets datasource.
			if (results.GetType() == typeof(System.Data.DataSet))  
			{	
				//Add renamed data tables to the working set
				foreach(DataTable dataTable in ((System.Data.DataSet)results).Tables)
				{
					// A table with the same name is replaced rather than merged.
					if (dataSet.Tables.Contains(dataTable.TableName))
					{
						dataSet.Tables.Remove(dataTable.TableName);
					}
					// Copy is needed because a DataTable can belong to only one DataSet, and this
					// one already belongs to the command's result.
					dataSet.Tables.Add(dataTable.Copy());
					// Filled rows stand unchanged, so Update does not insert them again.
					dataSet.Tables[dataTable.TableName].AcceptChanges();
				}
			}
			else
			{
				//Build a new Data Table for just the results
                var tableTemp = new DataTable("Scalar");
				tableTemp.Columns.Add("Scalar");
				//Add renamed data tables to the working set
                var rowTemp = tableTemp.NewRow();
				rowTemp[0] = results;
				tableTemp.Rows.Add(rowTemp);
				// An existing "Scalar" table is replaced, as a result table of the same name is.
				if (dataSet.Tables.Contains(tableTemp.TableName))
				{
					dataSet.Tables.Remove(tableTemp.TableName);
				}
				dataSet.Tables.Add (tableTemp);
			}

			return recordsAffected;
		}

		public int Update(DataSet dataSet)
		{
			int recordsAffected = 0;
			int rowsInserted = 0;
			// Every new row of the first table goes through the insert command, with each column
			// value set on the parameter of the same name, and is then accepted. Other rows are left
			// as they are.
			foreach (DataRow row in dataSet.Tables[0].Rows)
			{
				if (row.RowState != DataRowState.Added)
					continue;
				foreach (DataColumn column in dataSet.Tables[0].Columns)
				{
					((IDataParameter)_insertCommand.Parameters[column.ColumnName]).Value = row[column.ColumnName];
				}
				_insertCommand.Execute(out recordsAffected);
				row.AcceptChanges();
				rowsInserted++;
			}
			return rowsInserted;
		}

		public IDbCommand UpdateCommand
		{
			get
			{
				return _updateCommand;
			}
			set
			{
				this._updateCommand = (CSVCommand)value;
			}
		}

		public IDbCommand SelectCommand
		{
			get
			{
				return _selectCommand;
			}
			set
			{
				this._selectCommand = (CSVCommand)value;
			}
		}

		public IDbCommand DeleteCommand
		{
			get
			{
				return _deleteCommand;
			}
			set
			{
				this._deleteCommand = (CSVCommand)value;
			}
		}

		public IDbCommand InsertCommand
		{
			get
			{
				return _insertCommand;
			}
			set
			{

				this._insertCommand = (CSVCommand)value;
			}
		}

		#endregion
	}
}
