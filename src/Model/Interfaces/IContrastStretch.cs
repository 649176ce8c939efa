namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IContrastStretch.
	/// </summary>
	public interface IContrastStretch
	{
		/// <summary>
		/// The cluster names which image group the stretch is applied to.
		/// </summary>
		void ApplyContrastStretch(string cluster, bool ignoreModality);

		float[] GetContrastStretchValues(string cluster);
	}
}
