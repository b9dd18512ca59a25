using System;
using System.Data;
using System.Runtime.Serialization;

namespace Sage.Data.CSV
{
	/// <summary>
	/// C# object model for a generic database exception
	/// </summary>
	[Serializable]
	public class CSVCommandException : DataException
	{
		/// <summary>
		/// deserialization ctor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CSVCommandException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		/// <summary>
		/// ctor w/o parameters
		/// </summary>
		public CSVCommandException()
		{
		}
		/// <summary>
		/// ctor for db provider info
		/// </summary>
		/// <param name="errMsg"></param>
		public CSVCommandException(String errMsg)
			: base(errMsg)
		{
		}
		/// <summary>
		/// ctor for db provider info
		/// </summary>
		/// <param name="errMsg"></param>
		/// <param name="inner"></param>
		public CSVCommandException(String errMsg, Exception inner)
			: base(errMsg, inner)
		{
		}
	}
}
