namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Method used to resample an image: 1 replicate, 2 linear, 3 cubic, 4 Berry (all applied in
	/// both directions). Instances are immutable and compare by value.
	/// </summary>
	public sealed class InterpolationMethod
	{
		public enum InterpMethodType
		{
			Replicate = 1,
			Linear = 2,
			Cubic = 3,
		}

		private const int Berry = 4;

		private readonly int method;

		/// <summary>
		/// The method used when nothing else is asked for: linear.
		/// </summary>
		public static InterpolationMethod Default
		{
			get
			{
				return new InterpolationMethod(InterpMethodType.Linear);
			}
		}

		public InterpolationMethod(int method)
		{
			this.method = method;
		}

		public InterpolationMethod(InterpMethodType method)
			: this((int) method)
		{
		}

		public bool IsBiReplicate
		{
			get { return this.method == (int) InterpMethodType.Replicate; }
		}

		public bool IsBiLinear
		{
			get { return this.method == (int) InterpMethodType.Linear; }
		}

		public bool IsBiCubic
		{
			get { return this.method == (int) InterpMethodType.Cubic; }
		}

		public bool IsBiBerry
		{
			get { return this.method == Berry; }
		}

		/// <summary>
		/// Source pixels read along each axis per output pixel: 1, 2, 4 (cubic) or 2 (Berry).
		/// </summary>
		public int KernelSize
		{
			get
			{
				return IsBiCubic ? 4 : (IsBiReplicate ? 1 : 2);
			}
		}

		public override bool Equals(object obj)
		{
			return obj is InterpolationMethod && this.method == ((InterpolationMethod) obj).method;
		}

		public override int GetHashCode()
		{
			return this.method;
		}

		public override string ToString()
		{
			return IsBiBerry ? "Berry" : ((InterpMethodType) this.method).ToString();
		}
	}
}
