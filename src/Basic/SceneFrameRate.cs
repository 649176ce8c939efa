using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic {
	/// <summary>
	/// Contains the frame rate of (for instance) a key image/frame collection.
	/// </summary>
	public sealed class SceneFrameRate{
		private double sceneFrameRate = 5.0;

		/// <summary>
		/// Keeps callers from creating an instance without a rate; the 5.0 default applies only
		/// here.
		/// </summary>
		private SceneFrameRate()
		{}

		/// <summary>
		/// Constructs a scene frame rate object with the specified value (frame per second).
		/// </summary>
		/// <param name="aValue"></param>
		public SceneFrameRate (double aValue) {
			sceneFrameRate = aValue;
		}

		/// <summary>
		/// The value (frame per second).
		/// </summary>
		public double Value {
			get {
				return sceneFrameRate;
			}
		}
		
		/// <summary>
		/// Compares if the frame rate (double value) of the SceneFrameRate objects
		/// are the same.
		/// </summary>
		/// <param name="obj">The object that is compared with this instance.</param>
		public override bool Equals(object obj) {
			if (obj is SceneFrameRate) {
				SceneFrameRate sceneObj = (SceneFrameRate) obj;
				// Uses Compare.Equals, not ==, for the double comparison. GetHashCode uses the
				// exact value, so values equal under a tolerance could hash apart.
				return Compare.Equals(sceneFrameRate, sceneObj.Value);
			}
			return false;
		}
		
		/// <summary>
		/// Serves as a hash function for a particular type, suitable for use in 
		/// hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>A hash code for the current SceneFrameRate object.</returns>
		public override int GetHashCode() {
			return sceneFrameRate.GetHashCode();
		}
	}
}
