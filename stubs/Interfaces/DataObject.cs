// Stand-in for the platform assembly Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject: the
// data object a scene is described by (only held and passed on, no member is called).
namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
	/// <summary>
	/// Data object of the platform's data access layer.
	/// </summary>
	public interface IDataObject
	{
	}
}
