// Plain stand-in for the volume renderer's public interface assembly Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume:
// the volume side of an application context (no renderer here).
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;

namespace Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume
{
	/// <summary>The volume side of an application context.</summary>
	public interface IVolumeContext
	{
		IVolumeResourceManager VolumeResourceManager { get; }
	}
}
