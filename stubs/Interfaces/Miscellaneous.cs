// Stand-in for the platform assembly Zentevik.EvvaVex.Public.Interfaces.Miscellaneous: the broker
// that creates service instances by alias.
namespace Zentevik.EvvaVex.Public.Interfaces.Miscellaneous
{
	/// <summary>
	/// Creates instances of services registered under an alias.
	/// </summary>
	public interface IBroker
	{
		object CreateInstance(string alias);
		bool HasAlias(string alias);
	}
}
