/*
 * Describes the CSV data source to callers of IConnectionInfo with fixed values: a constant
 * connection string and a constant database type. It is a designer component that creates a
 * private container at construction and disposes of it along with itself.
 */
using System;

using System.ComponentModel;

using Sage.AOF;
using Sage.Data.AOF;

namespace Sage.Data.CSV
{
	/// <summary>
	/// Summary description for CSVConnectionInfo.
	/// </summary>
	public class CSVConnectionInfo : System.ComponentModel.Component, IConnectionInfo
	{
		#region IConnectionInfo Members

		public void ApplyParameters(WorkingSet ws)
		{
            throw new System.Exception("The method or operation is not implemented.");
		}

		public IConnectionInfo Clone()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The value is the same constant for every instance and names no file, unlike the
		/// connection string that CSVConnection parses.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return "Nothing";
			}
		}

		public string DBType
		{
			get
			{
				return "ADO.Net DataSet";
			}
		}

		public void SetFlag(string flagName, object flagValue)
		{
            throw new System.Exception("The method or operation is not implemented.");
		}

		public void SetParameter(string parameterName, object value)
		{
            throw new System.Exception("The method or operation is not implemented.");
		}

		#endregion

		#region Component Designer generated code
		// Required designer variable.
		private System.ComponentModel.IContainer components = null;
		public CSVConnectionInfo()
		{
			// This call is required by the Windows.Forms Designer.
			this.InitializeComponent();
		}
		/// <summary>
		/// Adds this component to the given container before creating its own private container.
		/// </summary>
		public CSVConnectionInfo(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			this.InitializeComponent();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit dispose releases the private container; when disposing is false,
			// only the base class cleanup runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
