// Stand-in for Sage.AOF and Sage.Data.AOF, the maker's application framework: the host program that takes
// connection infos, which can't be had. It holds only what CSVConnectionInfo names, so the provider builds.
namespace Sage.AOF
{
	/// <summary>
	/// The host's working set, that a connection info applies its parameters to.
	/// </summary>
	public class WorkingSet
	{
	}
}

namespace Sage.Data.AOF
{
	using Sage.AOF;

	/// <summary>
	/// How the host reads a data source's connection.
	/// </summary>
	public interface IConnectionInfo
	{
		void ApplyParameters(WorkingSet ws);
		IConnectionInfo Clone();
		string ConnectionString { get; }
		string DBType { get; }
		void SetFlag(string flagName, object flagValue);
		void SetParameter(string parameterName, object value);
	}
}
