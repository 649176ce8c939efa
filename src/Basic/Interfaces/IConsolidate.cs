namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// The requirement to implement multistep processes becomes more and more important.
	/// The interface ICompose provides an interface to take multiple steps for example to
	/// compose a scene. To avoid each inherited class has to implement the fields 
	/// needed to check for changed and so on the functionality was moved to a higher level:
	/// the class Composable. Since the mechanism is based on time stamps and not all objects
	/// needed shell be derived from composable there is now an intermediate interface 
	/// which provides the mechanisms between the interface and the class 
	/// </summary>
	public interface IConsolidate
	{
		/// <summary>
		/// Checks consolidation state and timestamps and takes actions
		/// </summary>
		/// <returns>Returns the time of the consolination, good to compare against to check if modified again in the mean time.</returns>
		TimeStamp	Consolidate		();

		/// <summary>
		/// Decomposes the content, enforce update
		/// </summary>
		void		DeConsolidate	();

		/// <summary>
		/// Returns if the last consolidation is after the timestamp passed
		/// </summary>
		/// <param name="timeStamp">Time to check</param>
		/// <returns>True if last consolidation is newer than the time supplied.</returns>
		bool		IsConsolidated	(TimeStamp timeStamp);
	}
}
