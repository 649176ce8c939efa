namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	using Basic.Interfaces;
	/// <summary>
	/// Summary description for IModel.
	/// </summary>
	public interface IModel : INotifier, IActivate, IName
	{
		/// <summary>
		/// Resource is the data object behind the model.
		/// </summary>
		object	Resource {set;get;}

		bool	IsEmpty { get; }

		void	Reset();

		/// <summary>
		/// Returns a copy independent of the original; callers cast the result.
		/// </summary>
		object	DeepClone();
	}
}
