namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
	/// <summary>
	/// Wrapper class for text data objects.
	/// </summary>
    public class TextModel : AbstractModel, Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces.ITextModel
	{
        /// <summary>
        /// Null is stored as given, but the getter hides it: readers always get a string, the empty
        /// one when null was set.
        /// </summary>
        private string text;

		/// <summary>
		/// Get the text.
		/// </summary>
        public virtual string Text
		{
			get
			{
				if (text == null)
				{
					return "";
				}
				else
				{
					return text;
				}
			}
			set
			{
				text = value;
				// Notifies on every set, even when the text is unchanged, unlike the
				// transformation setters.
				NotifyChange(null);
			}
		} // property text

		/// <summary>
		/// Initialize an empty Textmodel.
		/// </summary>
		public TextModel() : this("")
		{
		} // default constructor

		/// <summary>
		/// Initialize the Textmodel with a given string.
		/// </summary>
        public TextModel(string str)
        {
            // Text changes are notified asynchronously, so listeners may run after the setter has
            // returned.
            this.SyncMode = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces.NotifierSyncMode.ASynchronous;

            this.text = str;
        } // constructor

	}
}
