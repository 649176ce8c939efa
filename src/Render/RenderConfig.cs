/*
 * Pairs a Type with a Boolean Cache flag. ToString prints the type name and the flag, and it
 * throws for a default instance, whose Type is null.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
public struct RenderConfig
{
	private Type type;
	private Boolean cache;

	#region properties

	public Type Type
	{
		get { return type; }
		set { type = value; }
	}

	public Boolean Cache
	{
		get { return cache; }
		set { cache = value; }
	}

	#endregion

	public RenderConfig(Type aType, Boolean doCache)
	{
		type = aType;
		cache = doCache;
	}

	#region OperatorOverrides

	public override String ToString()
	{
		return Type.Name + " Cached:" + Cache;
	}

	#endregion
}
}
