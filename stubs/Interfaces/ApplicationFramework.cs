// Stand-in for the platform assembly Zentevik.EvvaVex.Private.Interfaces.Applications.Framework:
// the application context a view area finds among its parents.
using Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume;

namespace Zentevik.EvvaVex.Private.Interfaces.Applications.Framework
{
	/// <summary>
	/// Services shared by one application.
	/// </summary>
	public interface IApplicationContext
	{
		IVolumeContext VolumeContext { get; }
	}

	/// <summary>
	/// Gives access to the application context.
	/// </summary>
	public interface IGetApplicationContext
	{
		IApplicationContext ApplicationContext { get; }
	}
}
