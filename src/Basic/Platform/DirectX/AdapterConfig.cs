/*
 * Value type describing a renderer display mode by three flags: enabled, full screen and vertical
 * sync. The presets are Empty with all flags false, FullScreen with all flags true, and Windowed
 * with only enabled set.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
  /// <summary>
  /// describes the display mode of renderer
  /// </summary>
  public struct AdapterConfig
  {
	public static AdapterConfig Empty{get { return new AdapterConfig(false, false, false); }}
	public static AdapterConfig FullScreen { get { return new AdapterConfig(true, true, true); } }
	public static AdapterConfig Windowed { get { return new AdapterConfig(false, false, true); } }

	public bool Enabled
	{
	  get { return enabled; }
	  set { enabled = value; }
	}

	public bool IsFullScreen
	{
	  get { return fullScreen; }
	  set { fullScreen = value; }
	}

	public bool VSync
	{
	  get { return vsync; }
	  set { vsync = value; }
	}

	/// <summary>
	/// Parameter order is full screen, vsync, enabled, which matches the preset constructions
	/// above.
	/// </summary>
	public AdapterConfig(bool isFullScreen, bool applyVsync, bool isEnabled)
	{
	  fullScreen = isFullScreen;
	  vsync = applyVsync;
	  enabled = isEnabled;
	}

	public override bool Equals(object obj)
	{
	  if (obj is AdapterConfig)
	  {
		AdapterConfig other = (AdapterConfig)obj;
		return enabled == other.enabled && fullScreen == other.fullScreen && vsync == other.vsync;
	  }
	  return false;
	}

	public static bool operator ==(AdapterConfig a, AdapterConfig b)
	{
	  // The static object.Equals boxes both values and defers to the override, so equality
	  // compares all three flags.
	  return Equals(a,b);
	}

	public static bool operator !=(AdapterConfig a, AdapterConfig b)
	{
	  return !Equals(a, b);
	}

	public override int GetHashCode()
	{
	  return base.GetHashCode();
	}

	/// <summary>
	/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
	/// </summary>
	/// <returns>
	/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
	/// </returns>
	public override string ToString()
	{
	  // Other flags are ignored when disabled: Empty and new AdapterConfig(true, true, false) both
	  // print "Disabled" yet are not equal.
	  if(enabled)
	  {
		return (fullScreen ? "fullScreen" : "windowed") + (vsync ? " vsync" : "");
	  }
	  return "Disabled";
	}

	private bool enabled;
	private bool fullScreen;
	private bool vsync;
  }
}
