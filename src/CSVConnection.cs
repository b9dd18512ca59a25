using System;
using System.Data;
using System.IO;
using System.ComponentModel;

namespace Sage.Data.CSV
{
	/// <summary>
	/// Summary description for CSVConnection.
	/// </summary>
	[ToolboxItem(false)]
	public class CSVConnection : Component, IDbConnection, IDisposable
	{
		private string _connectionString;
		private ConnectionState _connectionState;
        private string _filename;
		private string _schema;
		private FileStream _fsCSVData;
		/// <summary>
		/// By default the first non-comment line of the file is the header.
		/// </summary>
		private bool _selfDefinedCSV = true;

		public CSVConnection(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		public CSVConnection()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion


		#region IDbConnection Members
		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			CSVTransaction transaction = new CSVTransaction();
			transaction.BeginTransaction(this);
			return transaction;

		}

		public IDbTransaction BeginTransaction()
		{
			CSVTransaction transaction = new CSVTransaction();
			transaction.BeginTransaction(this);
			return transaction;
		}

		public void ChangeDatabase(string databaseName)
		{
			this.Close();
			// The name is a connection string, as Database gives it, and is parsed like one, so Open
			// opens the file that it names.
			_connectionString = databaseName;
			this.ParseConnectionString();
			this.Open();
		}

		public void Close()
		{
			//Close the file handle to the CSV File
			if(_fsCSVData != null)
			{
				_fsCSVData.Close();
			}
			_connectionState = ConnectionState.Closed;
		}

		/// <summary>
		/// Closes the file, so a connection disposed while open does not keep it locked.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				this.Close();
			}
			base.Dispose( disposing );
		}

		public int ConnectionTimeout
		{
			get { return 0; }
		}

		public IDbCommand CreateCommand()
		{
			CSVCommand command = new CSVCommand();
			command.Initialize(this);
			return command;
		}

		public string Database
		{
			get { return _connectionString; }
		}

		public void Open()
		{
			//Open a handle to the CSV file
			if (State != ConnectionState.Open)
			{
				// A missing file is created empty. File.Open with this overload shares nothing, so
				// the file is locked until Close.
				_fsCSVData = File.Open(_filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				_connectionState = ConnectionState.Open;
			}
		}

		public ConnectionState State
		{
			get { return _connectionState; }
		}
		#endregion

		#region IDbConnection Members
		public string ConnectionString
		{
			get {return _connectionString;}
			set
			{
				_connectionString = value;
				this.ParseConnectionString();
			}
		}
		#endregion

		public void Initialize(string connectionString)
		{
			_connectionString = connectionString;
			this.ParseConnectionString();
		}

		private void ParseConnectionString()
		{
			// Closing first keeps a handle to the old file from outliving a change of file name.
			this.Close();

			//Split the connectionstring based on the ';' delimiter
			string[] Params = _connectionString.Split(new char[]{';'});
			// Keys are matched case-insensitively, and unknown or empty items are ignored. Text
			// after a second '=' in an item is dropped.
			foreach (string sItem in Params)
			{
				//Split each item based on the '=' delimiter
				string[] ParamItem = sItem.Split(new char[]{'='});
				string paramName = ParamItem[0].Trim().ToLower();
				string paramValue = string.Empty;
				//Deal with occassions where the FILENAME= was the last item in the connection string.
				if (ParamItem.Length > 1)
				{
					paramValue = ParamItem[1];
				}
				
				//Assign the Member variables based on the parameter equal to item in the connectionstring.
				switch (paramName)
				{
					case ("filename"):
                        _filename = paramValue;
						break;
					case ("selfdefined"):
						// Only "true" or "false" in any case is accepted. An empty or other value
						// throws FormatException.
						_selfDefinedCSV = Convert.ToBoolean(paramValue);
						break;
					case ("schema"):
						_schema = paramValue;
						break;
				}
			}
		}
		private const string COMMENTS = "Comments";
		private const string REJECT = "Rejection"; 
		private const string ROWNUMBER = "RowNumber";

		public FileStream CSVData
		{
			get {return _fsCSVData;}
		}

		public bool SelfDefined
		{
			get {return _selfDefinedCSV;}
		}
		/// <summary>
		/// Builds a DataTable representing the Schema for the CSV.
		/// </summary>
		public DataTable Schema
		{
			// Reads the schema file on every access. Only the first non-comment line is used, and
			// the collected comments are discarded.
			get 
			{
				if (_schema == null) 
				{
					return null;
				}
				DataTable tableSchema = new DataTable("Data");

				FileStream fs = null;
				// try to open the schema file.
				try
				{
					fs = File.Open(_schema, FileMode.Open, FileAccess.Read);
				}
				catch(Exception exc)
				{
					throw new Exception("Unable to read CSV Schema.  CSVConnection.cs", exc);
				}
				StreamReader sr = new StreamReader(fs);
				string contents;
				string comments = string.Empty;

				// STEP 2  this is where we read the schema file into the tableSchema object

				while (!sr.EndOfStream)
				{
					contents = sr.ReadLine();
					if (contents.StartsWith(";"))
					{
						comments += contents + "\n";
					}
					else
					{
						//Check to see if the file is self defined
						if (this.SelfDefined)
						{
							// Splits on plain commas, without the quote handling used for data
							// lines. A blank first line yields one empty name and throws.
							foreach (string colname in contents.Split(new char[]{','}))
							{
								if (colname.Length > 0)
								{	
									tableSchema.Columns.Add(new DataColumn(colname.Trim())); 
								}
								else
								{	
									sr.Close();
									throw new CSVCommandException("Invalid Column Name in CSV file."); 
								}
							}

							//Add any default columns
							tableSchema.Columns.Add(new DataColumn(ROWNUMBER, typeof(int)));
							tableSchema.Columns.Add(new DataColumn(COMMENTS, typeof(string)));
							tableSchema.Columns.Add(new DataColumn(REJECT, typeof(string)));
							break;
						}
						else
						{
							//Get values from comma delimited list
							string[] vals = contents.Split(new char[]{','});
							int columnCnt = vals.Length;
							//Create dataset schema
							for (int colNumber = 0; colNumber < columnCnt;  colNumber++)
							{
								tableSchema.Columns.Add(new DataColumn(colNumber.ToString()));
							}

							//Add any default columns
							tableSchema.Columns.Add(new DataColumn(ROWNUMBER, typeof(int)));
							tableSchema.Columns.Add(new DataColumn(COMMENTS, typeof(string)));
							tableSchema.Columns.Add(new DataColumn(REJECT, typeof(string)));
							break;
						}
					}

				}

				//Close the open files
				sr.Close();
				fs.Close();

				return tableSchema;
			}
		}
	}
}
