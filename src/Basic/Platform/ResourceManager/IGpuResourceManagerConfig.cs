/*
 * Configures the GPU resource manager: node groups, full-screen, vertical sync and enable flags
 * per adapter, texture cache limits and statistics, purging, and a recycle bin.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager
{
	/// <summary>
	/// Summary description for IGpuResourceManagerConfig.
	/// </summary>
	public interface IGpuResourceManagerConfig
	{
		bool	AddNodeToGroup		(Guid nodeID, string groupName);
		bool	RemoveNodeFromGroup	(Guid nodeID);
		bool	IsFullScreen		(int adapterId);
		bool	VSync				(int adapterId);
		bool	IsEnabled			(int adapterId);

		/// <summary>
		/// Cache and recycle settings can be written, while CacheSize, AllocatedSize and
		/// AllocatedTextures are read-only figures.
		/// </summary>
		bool	IsCacheEnabled		{set;get;}
		long	CacheSize			{get;}
		long	AllocatedSize		{get;}
		int		AllocatedTextures	{get;}
		int		MaximumCacheSize	{set;get;}

		void	PurgeAllResources	();

		bool	RecycleBinEnabled	{set;get;}
		bool	Enabled				{set;get;}
		int		RecycleSize			{set;get;}
		int		RecycleRecurrence	{set;get;}
	}
}
