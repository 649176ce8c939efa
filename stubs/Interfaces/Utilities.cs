// Stand-in for the platform assembly Zentevik.EvvaVex.Private.Interfaces.Utilities: the attribute
// that marks types whose interface changes need review.
using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
	/// <summary>
	/// Marks a type whose breaking changes need review; the comment says why.
	/// </summary>
	public sealed class ControlledByTqtAttribute : Attribute
	{
		public ControlledByTqtAttribute(string comment)
		{
		}
	}
}
