// Stand-in for the platform assembly Zentevik.EvvaVex.Private.Base.Utilities (Brokering): finds the
// broker service. No broker service runs here, so there is none to find.
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
	/// <summary>
	/// Access to the broker of the running platform.
	/// </summary>
	public static class Broker
	{
		/// <summary>
		/// Returns the named broker (null: the default one), or null when no broker service runs,
		/// as here; callers then use their own fallbacks.
		/// </summary>
		public static IBroker GetBroker(string name)
		{
			return null;
		}
	}
}
