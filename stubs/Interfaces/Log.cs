// Stand-in for the platform assembly Zentevik.EvvaVex.Public.Interfaces.Log: the logging service
// interface (only obtained through the broker, no member is called).
namespace Zentevik.EvvaVex.Public.Interfaces.Log
{
	/// <summary>
	/// Logging service.
	/// </summary>
	public interface ILogging
	{
	}
}
