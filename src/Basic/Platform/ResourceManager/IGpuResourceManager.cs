/*
 * Holds a Direct3D device for each adapter and maps node ids to adapters. It also allocates and
 * frees textures, and stores textures under keys that it hands back.
 */
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager
{
	/// <summary>
	/// Summary description for IGpuResourceManager.
	/// </summary>
	public interface IGpuResourceManager
	{
		void		SetDevice			(int adapterId, Device device);
		Device		GetDevice			(int adapterId);
		int			GetAdapterId		(Guid nodeId);

		Texture		AllocateTexture		(Guid nodeID, Usage usage, Pool memoryPool, Format format, int width, int height);
		void		DeAllocateTexture	(Texture texture);

		/// <summary>
		/// The returned key is the one that is later passed to Get or Remove.
		/// </summary>
		object		Put					(Texture texture);
		Texture		Get					(object key);
		Texture		Remove				(object key);
	}
}
