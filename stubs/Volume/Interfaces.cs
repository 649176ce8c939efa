// Plain stand-in for the volume renderer's interface assembly Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume:
// the renderable objects, resources and scene encoder the 3-D path uses (no renderer here).
using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Viewing.Foundation.Types.Geometric;

namespace Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume
{
	/// <summary>An object the renderer reads while it renders.</summary>
	public interface IVvcObject
	{
		void LockForReading();
		void UnlockForReading();
	}

	/// <summary>A shared resource claimed by a client id.</summary>
	public interface IVolumeResource
	{
		/// <summary>Claims the resource for the client; false when refused.</summary>
		bool Access(string clientId);
		void Release(string clientId);
		/// <summary>The renderer objects that belong to the resource.</summary>
		IEnumerable AttachedResources { get; }
	}

	/// <summary>A volume resource.</summary>
	public interface IVolume : IVolumeResource
	{
	}

	/// <summary>Hands out the volume resources by UID.</summary>
	public interface IVolumeResourceManager
	{
		IVolumeResource Get(string uid);
	}

	/// <summary>Turns a scene data object into a renderer scene.</summary>
	public interface ISceneEncoder
	{
		void GetSceneResources(IDataObject scene, bool recursive, IVolumeResourceManager resourceManager, ref List<IVolumeResource> resources);
		VvcId EncodeScene(IDataObject scene, TransformationMatrix3d displacement, bool recursive, List<IVolumeResource> resources);
	}
}
