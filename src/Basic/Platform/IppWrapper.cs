/*
 * Wraps a native Intel IPP library, loaded through P/Invoke, and offers pixel-level helpers that
 * fill, copy, resize, rotate, blend, palette-map and reorder channels of managed pixel arrays or
 * raw pointers. Most helpers pin their arrays with fixed and turn row-major pixel positions into
 * element or byte offsets. They pass byte row steps to one native call and log a non-success
 * IppStatus through JLog instead of throwing. The static constructor decides availability once,
 * and VersionNumber is cached on first use. That version selects the cubic interpolation code, the
 * colour-key compositing path and the palette-swap path. Resize reads UsedResizeFunction on every
 * call to pick among three resize strategies.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Rectangle=System.Drawing.Rectangle;
using Size=System.Drawing.Size;
using Math=System.Math;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	/// <summary>
	/// Intel Integrated Performance Primitives Library
	/// </summary>
	public static partial class IppWrapper
	{
		/// <summary>
		/// Returned by FullName and built into the log messages that the Enabled setter writes.
		/// </summary>
		private const String fullName = "Intel Integrated Performance Primitives Library";

		/// <summary>
		/// All four library names point at the same DLL, so the ippi, ipps, ippcv and core import
		/// groups resolve from one module; changing one constant redirects only the imports
		/// declared with that name.
		/// </summary>
		private const String ippiLibName = @"Zentevik.EvvaVex.Private.Base.Ipp.IppMip.dll";
		private const String ippsLibName = @"Zentevik.EvvaVex.Private.Base.Ipp.IppMip.dll";
		private const String ippcvLibName = @"Zentevik.EvvaVex.Private.Base.Ipp.IppMip.dll";
		private const String ippcoreLibName = @"Zentevik.EvvaVex.Private.Base.Ipp.IppMip.dll";

		/// <summary>
		/// Interpolation code that the three resize paths and Test pass for bicubic instead of
		/// IppiHintAlg.ippCubic when VersionNumber is above 52; Rotate always uses ippCubic.
		/// </summary>
		private const int ippCubic2pB05C03 = 7;

		/// <summary>
		/// Written only by the static constructor: true once reading Version made a native call
		/// without throwing, false otherwise. Available returns it and Enabled combines it with the
		/// user switch.
		/// </summary>
		private static readonly bool available = false;
		/// <summary>
		/// User switch only; the Enabled getter reports it together with available, so true here
		/// does not mean the library loaded.
		/// </summary>
		private static bool enabled = true;
		private static bool testMode = false;
		/// <summary>
		/// Strategy that Resize reads on every call; changing UsedResizeFunction affects only calls
		/// made after the change.
		/// </summary>
		private static ResizeFunction resizeFunction = ResizeFunction.ResizeSqr;

		private static unsafe byte[] unityLut = null;

		/// <summary>
		/// Builds the 256-entry identity table on first access, so entry i holds i (for example 200
		/// maps to 200). LookUpRGBToXRGB uses the same table for all three channels when it gets no
		/// lut, so the palette call copies the channel values unchanged.
		/// </summary>
		private static unsafe byte[] UnityLut
		{
			get
			{
				if (unityLut == null)
				{
					unityLut = new byte[256];
					for (uint i = 0; i < 256; i++)
					{
						unityLut[i] = (byte)i;
					}
				}
				return unityLut;
			}
		}

		/// <summary>
		/// Starts at -1, meaning not yet queried. VersionNumber replaces it with major*10+minor, or
		/// with 0 after a failure, so the native version query runs at most once.
		/// </summary>
		private static int versionNumber = -1;

		private static int[] levels8 = null;

		/// <summary>
		/// Packs the library version into one number, for example 7.0 becomes 70 and 5.3 becomes
		/// 53. Tests such as "&gt; 52" therefore mean 5.3 or later, and "&gt;= 60" means 6.0 or
		/// later. A failed query is logged and stored as 0, which makes every version test pick the
		/// older code path from then on.
		/// </summary>
		public static unsafe int VersionNumber
		{
			get
			{
				if (versionNumber < 0)
				{
					try
					{
						IppLibraryVersion version = new IppLibraryVersion(ippiGetLibVersion());
						versionNumber = version.major * 10 + version.minor;
					}
					catch(Exception e)
					{
						JLog.Error = e;
						versionNumber = 0;
					}
				}
				return versionNumber;
			}
		}

		/// <summary>
		/// Reading Version makes the first native call. If the DLL or the entry point cannot be
		/// loaded, the exception is caught, two error lines are logged and available stays false.
		/// The helpers below do not check Available themselves, so callers are expected to consult
		/// Enabled or Available before using them.
		/// </summary>
		static unsafe IppWrapper()
		{
			try
			{
				JLog.Info = "IPP Version:" + Version;
				available = true;
			}
			catch (Exception e)
			{
				JLog.Error = e;
				JLog.Error = "Intel Integrated Performance Primitives Library not Available";
				available = false;
			}
		}

		#region Diagnostics

		/// <summary>
		/// Queries the library on every read with no caching. It returns
		/// "major.minor.majorBuild.build" followed by the build date, version text, name, current
		/// CPU type and target CPU. It throws if the library cannot be reached, which is what the
		/// static constructor relies on to detect availability.
		/// </summary>
		public static unsafe string Version
		{
			get
			{
				IppLibraryVersion version = new IppLibraryVersion(ippiGetLibVersion());
				String s =
					 " BuildDate:" + new String(version.buildDate) +
					 " Version:" + new String(version.version) +
					 " Name:" + new String(version.name) +
					 " CpuType:" + ippGetCpuType() +
					 " TargetCpu:" + version.targetCpu;

				return
					version.major + "." +
					version.minor + "." +
					version.majorBuild + "." +
					version.build + s;
			}
		}

		/// <summary>
		/// Never throws: any failure inside Version is swallowed and the fixed fallback text is
		/// returned instead.
		/// </summary>
		public static String Info
		{
			get
			{
				try
				{
					return "IPP Version: " + Version;
				}
				catch
				{
					return "IPP Not Available";
				}
			}
		}

		#endregion Diagnostics

		#region Informations

		public static string FullName
		{
			get { return fullName; }
		}

		public static bool Available
		{
			get { return available; }
		}

		public static bool TestMode
		{
			get { return testMode; }
			set { testMode = value; }
		}

		/// <summary>
		/// The getter is true only when the switch is on and the library loaded. Setting the same
		/// value returns at once, with no log and no native call. Otherwise the setter logs an
		/// error when enabling without the library and logs the effective state through the
		/// combined getter. On both enable and disable it then calls ippSetNumThreads(1); if the
		/// library is missing that call throws, and the exception is only logged.
		/// </summary>
		public static bool Enabled
		{
			get { return enabled && available; }
			set
			{
				if (enabled == value)
				{
					return;
				}
				enabled = value;
				if (enabled && !available)
				{
					JLog.Error = FullName + " not Available";
				}
				JLog.Info = FullName + (Enabled ? "" : " NOT") + " Activated";

				try
				{
					ippSetNumThreads(1);//rendering optimized manager = don't use multiple threads
				}
				catch (Exception e)
				{
					JLog.Error = e;
				}
			}
		}

		/// <summary>
		/// Selects the path Resize takes; the default field value is ResizeSqr.
		/// </summary>
		public static ResizeFunction UsedResizeFunction
		{
			get { return resizeFunction; }
			set { resizeFunction = value; }
		}

		#endregion Informations

		public enum  IppRoundMode
		{
			ippRndZero = 0,  // round toward 0
			ippRndNear			// round to nearest even
		}

		#region Native functions

		/// <summary>
		/// Each import binds by exact entry-point name, and the marshaller does not check
		/// signatures, so parameter types and order must match the native prototypes. Scan, step
		/// and pitch arguments are bytes per row, while sizes and rectangles are in pixels.
		/// Pointers must stay pinned for the duration of the call, which the wrappers ensure with
		/// fixed blocks. SuppressUnmanagedCodeSecurity removes the per-call security stack walk.
		/// </summary>
		[DllImport(ippcoreLibName, EntryPoint = @"ippiGetLibVersion")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int* ippiGetLibVersion();

		[DllImport(ippcoreLibName, EntryPoint = @"ippGetCpuType")]
		[SuppressUnmanagedCodeSecurity]
		public static extern IppCpuType ippGetCpuType();

		[DllImport(ippcoreLibName, EntryPoint = @"ippStaticInitCpu")]
		[SuppressUnmanagedCodeSecurity]
		public static extern IppStatus ippStaticInitCpu(IppCpuType cpu);

		/// <summary>
		/// Raw import returning a pointer to a native string; ippGetStatusString wraps it and is
		/// what every error log in this class uses.
		/// </summary>
		[DllImport(ippcoreLibName, EntryPoint = @"ippGetStatusString")]
		[SuppressUnmanagedCodeSecurity]
		private static extern IntPtr ippGetStatusStringPtr(IppStatus st);

		/// <summary>
		/// Copies the native ANSI text into a managed string, so callers never hold the native
		/// pointer.
		/// </summary>
		public static string ippGetStatusString(IppStatus st)
		{
			return Marshal.PtrToStringAnsi(ippGetStatusStringPtr(st));
		}

		[DllImport(ippcoreLibName, EntryPoint = @"ippSetNumThreads")]
		[SuppressUnmanagedCodeSecurity]
		public static extern IppStatus ippSetNumThreads(int numThr);

		[DllImport(ippcoreLibName, EntryPoint = @"ippGetNumThreads")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippGetNumThreads(int* numThr);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_8u_C1R(byte val, byte* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_8u_C3R(byte* val, byte* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_8u_C4R(byte* val, byte* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_8u_AC4R(byte* val, byte* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_8u_C4CR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_8u_C4CR(byte val, byte* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_16s_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_16s_C1R(short val, short* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_16u_C1R(short val, short* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiSet_32s_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSet_32s_C1R(int val, int* dst, int dstScan, IppiSize roiSize);

		[DllImport(ippsLibName, EntryPoint = @"ippsSet_8u")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsSet_8u(byte val, byte* dst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsSet_16s")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsSet_16s(short val, short* dst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsSet_32s")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsSet_32s(int val, int* dst, int len);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeShift_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeShift_8u_C1R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double srcRoiFractionX, double srcRoiFractionY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeShift_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeShift_8u_C3R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double srcRoiFractionX, double srcRoiFractionY, int interpolation);

		/// <summary>
		/// Planar forms take an int* to an array of three plane start addresses instead of one
		/// image pointer; ResizeCenter builds such an array for Byte3RGBBi images.
		/// </summary>
		[DllImport(ippiLibName, EntryPoint = @"ippiResizeShift_8u_P3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeShift_8u_P3R(int* srcPtrs, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, int* dstPtrs, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double srcRoiFractionX, double srcRoiFractionY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeShift_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeShift_8u_AC4R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double srcRoiFractionX, double srcRoiFractionY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeShift_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeShift_16u_C1R(ushort* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, ushort* dstPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double srcRoiFractionX, double srcRoiFractionY, int interpolation);

		/// <summary>
		/// ResizeSqrPixel calls need a scratch buffer whose size this reports for the destination
		/// size, channel count and interpolation mode; ResizeSqrPixel queries it before every
		/// resize.
		/// </summary>
		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixelGetBufSize")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixelGetBufSize(IppiSize dstSize, int Channel, int interpolation, int* pSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixel_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixel_8u_C1R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiRect dstRoiSizeInPixels, double srcStepX, double srcStepY, double shiftX, double shiftY, int interpolation, byte* pBuffer);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixel_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixel_16u_C1R(ushort* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, ushort* dstPtr, int dstScanInBytes, IppiRect dstRoiSizeInPixels, double srcStepX, double srcStepY, double shiftX, double shiftY, int interpolation, byte* pBuffer);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixel_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixel_8u_C3R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiRect dstRoiSizeInPixels, double srcStepX, double srcStepY, double shiftX, double shiftY, int interpolation, byte* pBuffer);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixel_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixel_8u_C4R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiRect dstRoiSizeInPixels, double srcStepX, double srcStepY, double shiftX, double shiftY, int interpolation, byte* pBuffer);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixel_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixel_8u_AC4R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiRect dstRoiSizeInPixels, double srcStepX, double srcStepY, double shiftX, double shiftY, int interpolation, byte* pBuffer);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeSqrPixel_8u_P3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeSqrPixel_8u_P3R(int* srcPtrs, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, int* dstPtrs, int dstScanInBytes, IppiRect dstRoiSizeInPixels, double srcStepX, double srcStepY, double shiftX, double shiftY, int interpolation, byte* pBuffer);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeCenter_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeCenter_8u_C1R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double centerX, double centerY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeCenter_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeCenter_8u_C3R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, double srcStepX, double srcStepY, double centerX, double centerY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeCenter_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeCenter_8u_C4R(byte* srcBasePtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstRoiPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double centerX, double centerY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeCenter_8u_P3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeCenter_8u_P3R(int* srcPtrs, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, int* dstPtrs, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double centerX, double centerY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeCenter_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeCenter_8u_AC4R(byte* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, double srcStepX, double srcStepY, double centerX, double centerY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiResizeCenter_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiResizeCenter_16u_C1R(ushort* srcPtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, ushort* dstPtr, int dstScanInBytes, IppiSize dstRoiSizeInPixels, double srcStepX, double srcStepY, double centerX, double centerY, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiWarpAffine_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiWarpAffine_8u_C1R(byte* srcBasePtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstRoiPtr, int dstScanInBytes, IppiRect dstRoiInPixels, double* matrix, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiWarpAffine_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiWarpAffine_16u_C1R(ushort* srcBasePtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, ushort* dstRoiPtr, int dstScanInBytes, IppiRect dstRoiInPixels, double* matrix, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiWarpAffine_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiWarpAffine_8u_C3R(byte* pSrc, IppiSize srcSize, int srcStep, IppiRect srcROI, byte* pDst, int dstStep, IppiRect dstROI, double* coeffs, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiWarpAffine_8u_P3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiWarpAffine_8u_P3R(byte** pSrc, IppiSize srcSize, int srcStep, IppiRect srcROI, byte** pDst, int dstStep, IppiRect dstROI, double* coeffs, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiWarpAffine_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiWarpAffine_8u_AC4R(byte* pSrc, IppiSize srcSize, int srcStep, IppiRect srcROI, byte* pDst, int dstStep, IppiRect dstROI, double* coeffs, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiRotate_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiRotate_8u_C1R(byte* srcBasePtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, byte* dstRoiPtr, int dstScanInBytes, IppiRect dstRoiInPixels, double angle, double xShift, double yShift, int interpolation);

		[DllImport(ippiLibName, EntryPoint = @"ippiRotate_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiRotate_16u_C1R(ushort* srcBasePtr, IppiSize srcSizeInPixels, int srcScanInBytes, IppiRect srcRoi, ushort* dstRoiPtr, int dstScanInBytes, IppiRect dstRoiInPixels, double angle, double xShift, double yShift, int interpolation);

		/// <summary>
		/// values and levels are parallel arrays of nrOfLevels entries; the plain form maps
		/// stepwise and the Linear form interpolates between levels. TestLookup and
		/// TestLookupLinear exercise the single-channel 8-bit pair.
		/// </summary>
		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_8u_C1R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_8u_C1R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_16s_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_16s_C1R(short* srcPtr, int srcScanInBytes, short* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_16s_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_16s_C1R(short* srcPtr, int srcScanInBytes, short* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_16s_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_16s_C3R(short* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_16s_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_16s_C3R(short* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_16s_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_16s_AC4R(short* srcPtr, int srcScanInBytes, int* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_16s_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_16s_AC4R(short* srcPtr, int srcScanInBytes, int* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_8u_AC4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_8u_AC4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_8u_C3R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_8u_C3R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_8u_C4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUT_Linear_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUT_Linear_8u_C4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* values, int* levels, int* nrOfLevels);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_8u_P4C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_8u_P4C4R(byte* srcPtrs, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_8u_C3AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_8u_C3AC4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_8u_C4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_8u_C1R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_16s_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_16s_C1R(ushort* srcPtr, int srcScanInBytes, ushort* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_8u_C1C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_8u_C1C4R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiScale_16u8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiScale_16u8u_C1R(ushort* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int hint);

		[DllImport(ippiLibName, EntryPoint = @"ippiConvert_16u8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiConvert_16u8u_C1R(ushort* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiConvert_8u32s_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiConvert_8u32s_C1R(byte* srcPtr, int srcScanInBytes, int* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiSwapChannels_8u_C3IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSwapChannels_8u_C3IR(byte* srcPtr, int srcScanInBytes, IppiSize srcRoiSizeInPixels, int* channelOrder);

		[DllImport(ippiLibName, EntryPoint = @"ippiSwapChannels_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSwapChannels_8u_AC4R(byte* srcPtr, int srcScanInBytes, byte* dstBasePtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels, int* channelOrder);

		[DllImport(ippcvLibName, EntryPoint = @"ippiYUVToRGB_8u_C3R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiYUVToRGB_8u_C3R(byte* srcPtr, int srcScanInBytes, byte* dstPtr, int dstScanInBytes, IppiSize roiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiRShiftC_16u_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiRShiftC_16u_C1IR(int bitsToShift, ushort* srcPtr, int srcScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippiLibName, EntryPoint = @"ippiRShiftC_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiRShiftC_16u_C1R(ushort* srcPtr, int srcScanInBytes, int bitsToShift, ushort* dstPtr, int dstScanInBytes, IppiSize srcRoiSizeInPixels);

		[DllImport(ippsLibName, EntryPoint = @"ippsTone_Direct_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsTone_Direct_32f(float* pDst, int len, float magn, float rfreq, float* pPhase, IppHintAlgorithm hint);

		[DllImport(ippsLibName, EntryPoint = @"ippsFFTFree_R_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsFFTFree_R_32f(IppsFFTSpec_R_32f* pFFTSpec);

		[DllImport(ippsLibName, EntryPoint = @"ippsFFTFwd_RToCCS_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsFFTFwd_RToCCS_32f(float* pSrc, float* pDst, IppsFFTSpec_R_32f* pFFTSpec, byte* pBuffer);

		[DllImport(ippsLibName, EntryPoint = @"ippsFFTInitAlloc_R_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsFFTInitAlloc_R_32f(IppsFFTSpec_R_32f** pFFTSpec, int order, int flag, IppHintAlgorithm hint);

		[DllImport(ippsLibName, EntryPoint = @"ippsVectorRamp_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsVectorRamp_32f(float* pDst, int len, float offset, float slope);

		[DllImport(ippsLibName, EntryPoint = @"ippsConvert_32f8s_Sfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsConvert_32f8s_Sfs(float* pSrc, sbyte* pDst, int len, IppRoundMode rndmode, int scaleFactor);

		[DllImport(ippsLibName, EntryPoint = @"ippsConvert_32f16s_Sfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsConvert_32f16s_Sfs(float* pSrc, short* pDst, int len, IppRoundMode rndmode, int scaleFactor);

		[DllImport(ippsLibName, EntryPoint = @"ippsConvert_32f32s_Sfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsConvert_32f32s_Sfs(float* pSrc, int* pDst, int len, IppRoundMode rndmode, int scaleFactor);

		[DllImport(ippsLibName, EntryPoint = @"ippsCopy_8u")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsCopy_8u(byte* pSrc, byte* pDst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsCopy_16s")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsCopy_16s(short* pSrc, short* pDst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsCopy_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsCopy_32f(float* pSrc, float* pDst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsConvert_32f8u_Sfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsConvert_32f8u_Sfs(float* pSrc, byte* pDst, int len, IppRoundMode rndmode, int scaleFactor);

		[DllImport(ippsLibName, EntryPoint = @"ippsConvert_32f16u_Sfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsConvert_32f16u_Sfs(float* pSrc, ushort* pDst, int len, IppRoundMode rndmode, int scaleFactor);

		[DllImport(ippsLibName, EntryPoint = @"ippsThreshold_LTValGTVal_32f_I")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsThreshold_LTValGTVal_32f_I(float* pSrcDst, int len, float levelLT, float valueLT, float levelGT, float valueGT);

		[DllImport(ippsLibName, EntryPoint = @"ippsAddC_32f_I")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsAddC_32f_I(float val, float* pSrcDst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsMulC_32f_I")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsMulC_32f_I(float val, float* pSrcDst, int len);

		[DllImport(ippsLibName, EntryPoint = @"ippsMulC_32f")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippsMulC_32f(float* pSrc, float val, float* pDst, int len);

		/// <summary>
		/// Palette lookups index the table directly by source value, using nBitSize significant
		/// bits of each source sample, so the table must hold at least 2^nBitSize entries (256 for
		/// 8 bits, 4096 for 12).
		/// </summary>
		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_16u24u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_16u24u_C1R(ushort* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte* pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_16u32u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_16u32u_C1R(ushort* pSrc, int srcStep, uint* pDst, int dstStep, IppiSize roiSize, uint* pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_16u8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_16u8u_C1R(ushort* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte* pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_8u24u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_8u24u_C1R(byte* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte* pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_8u32u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_8u32u_C1R(byte* pSrc, int srcStep, uint* pDst, int dstStep, IppiSize roiSize, uint* pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_8u_C1R(byte* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte* pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_16u_C1R(ushort* pSrc, int srcStep, ushort* pDst, int dstStep, IppiSize roiSize, ushort* pTable, int nBitSize);

		/// <summary>
		/// Multi-channel palette forms take byte** (or ushort**), one table pointer per channel;
		/// the C3A0C4R forms also take the constant alpha written into the fourth output byte.
		/// </summary>
		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_8u_AC4R(byte* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte** pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_8u_C4R(byte* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte** pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPaletteSwap_8u_C3A0C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPaletteSwap_8u_C3A0C4R(byte* pSrc, int srcStep, int alphaValue, byte* pDst, int dstStep, IppiSize roiSize, byte** pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_8u_C3A0C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_8u_C3A0C4R(byte* pSrc, int srcStep, int alphaValue, byte* pDst, int dstStep, IppiSize roiSize, byte** pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiLUTPalette_16u_C3A0C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiLUTPalette_16u_C3A0C4R(ushort* pSrc, int srcStep, int alphaValue, ushort* pDst, int dstStep, IppiSize roiSize, ushort** pTable, int nBitSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiAddC_8u_C1RSfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAddC_8u_C1RSfs(byte* pSrc, int srcStep, byte value, byte* pDst, int dstStep, IppiSize roiSize, int scaleFactor);

		[DllImport(ippiLibName, EntryPoint = @"ippiAddC_32f_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAddC_32f_C1IR(float value, float* pSrcDst, int srcDstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiConvert_16u32f_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiConvert_16u32f_C1R(ushort* pSrc, int srcStep, float* pDst, int dstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiConvert_32f16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiConvert_32f16u_C1R(float* pSrc, int srcStep, ushort* pDst, int dstStep, IppiSize roiSize, IppRoundMode roundMode);

		[DllImport(ippiLibName, EntryPoint = @"ippiConvert_8u32f_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiConvert_8u32f_C1R(byte* pSrc, int srcStep, float* pDst, int dstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiConvert_32f8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiConvert_32f8u_C1R(float* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, IppRoundMode roundMode);

		[DllImport(ippiLibName, EntryPoint = @"ippiFilterBox_32f_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiFilterBox_32f_C1R(float* pSrc, int srcStep, float* pDst, int dstStep, IppiSize dstRoiSize, IppiSize maskSize, IppiPoint anchor);

		[DllImport(ippiLibName, EntryPoint = @"ippiSub_32f_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSub_32f_C1IR(float* pSrc, int srcStep, float* pSrcDst, int srcDstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiMulC_32f_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiMulC_32f_C1IR(float value, float* pSrcDst, int srcDstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiAdd_32f_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAdd_32f_C1IR(float* pSrc, int srcStep, float* pSrcDst, int srcDstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiThreshold_LTValGTVal_32f_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiThreshold_LTValGTVal_32f_C1IR(float* pSrcDst, int srcDstStep, IppiSize roiSize, float thresholdLT, float valueLT, float thresholdGT, float valueGT);

		[DllImport(ippiLibName, EntryPoint = @"ippiThreshold_GT_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiThreshold_GT_8u_C1R(byte* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize, byte threshold);

		[DllImport(ippiLibName, EntryPoint = @"ippiThreshold_GT_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiThreshold_GT_16u_C1R(ushort* pSrc, int srcStep, ushort* pDst, int dstStep, IppiSize roiSize, ushort threshold);

		[DllImport(ippiLibName, EntryPoint = @"ippiCopy_32f_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCopy_32f_C1R(float* pSrc, int srcStep, float* pDst, int dstStep, IppiSize roiSize);

		[DllImport(ippcvLibName, EntryPoint = @"ippiAddWeighted_32f_C1IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAddWeighted_32f_C1IR(float* pSrc, int srcStep, float* pSrcDst, int srcDstStep, IppiSize roiSize, float alpha);

		/// <summary>
		/// AlphaCompC forms blend with one constant alpha per source image; ippiAlphaComp_8u_AC4R
		/// further down uses each pixel's own alpha instead.
		/// </summary>
		[DllImport(ippiLibName, EntryPoint = @"ippiAlphaCompC_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAlphaCompC_8u_AC4R(byte* pSrc1, int src1Step, byte alpha1, byte* pSrc2, int src2Step, byte alpha2, byte* pDst, int dstStep, IppiSize roiSize, IppiAlphaType alphaType);

		[DllImport(ippiLibName, EntryPoint = @"ippiAlphaCompC_8u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAlphaCompC_8u_C1R(byte* pSrc1, int src1Step, byte alpha1, byte* pSrc2, int src2Step, byte alpha2, byte* pDst, int dstStep, IppiSize roiSize, IppiAlphaType alphaType);

		[DllImport(ippiLibName, EntryPoint = @"ippiAlphaCompC_16u_C1R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAlphaCompC_16u_C1R(ushort* pSrc1, int src1Step, ushort alpha1, ushort* pSrc2, int src2Step, ushort alpha2, ushort* pDst, int dstStep, IppiSize roiSize, IppiAlphaType alphaType);

		[DllImport(ippiLibName, EntryPoint = @"ippiAlphaCompColorKey_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAlphaCompColorKey_8u_AC4R(byte* pSrc1, int src1Step, byte alpha1, byte* pSrc2, int src2Step, byte alpha2, byte* pDst, int dstStep, IppiSize roiSize, byte* colorKey, IppiAlphaType alphaType);

		[DllImport(ippiLibName, EntryPoint = @"ippiAlphaPremulC_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAlphaPremulC_8u_AC4R(byte* pSrc, int srcStep, byte alpha, byte* pDst, int dstStep, IppiSize roiSize);

		[DllImport(ippiLibName, EntryPoint = @"ippiCompColorKey_8u_C4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiCompColorKey_8u_C4R(byte* pSrc1, int src1Step, byte* pSrc2, int src2Step, byte* pDst, int dstStep, IppiSize roiSize, byte* colorKey);

		[DllImport(ippiLibName, EntryPoint = @"ippiSwapChannels_8u_C4IR")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiSwapChannels_8u_C4IR(byte* pSrcDst, int srcDstStep, IppiSize roiSize, int* dstOrder);

		[DllImport(ippiLibName, EntryPoint = @"ippiAlphaComp_8u_AC4R")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAlphaComp_8u_AC4R(byte* pSrc1, int src1Step, byte* pSrc2, int src2Step, byte* pDst, int dstStep, IppiSize roiSize, IppiAlphaType alphaType);

		#endregion Native functions

		#region Basic	


		/// <summary>
		/// Any value other than WarpAffine and ResizeCenter makes Resize fall through to
		/// ResizeSqrPixel.
		/// </summary>
		public enum ResizeFunction
		{
			ResizeCenter,
			WarpAffine,
			ResizeSqr
		};

		#endregion


		#region ipp7.0

		[DllImport(ippiLibName, EntryPoint = @"ippiAddC_16s_C1RSfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAddC_16s_C1RSfs(short* pSrc, int srcStep, short value, short* pDst, int dstStep, IppiSize roiSize, int scaleFactor);

		/// <summary>
		/// Offsets count short elements, and pointer arithmetic on short* scales them by 2, while
		/// the row steps passed to IPP are bytes (width*2). Example: source width 640 and srcPos
		/// (10,2) give 2*640+10 = 1290 elements, that is 2580 bytes. A scale factor of 0 adds the
		/// constant unscaled; the Sfs form saturates results to the 16-bit range.
		/// </summary>
		public static unsafe void Add(short* srcPtr, Size srcSize, Point srcPos, short* dstPtr, Size dstSize, Point dstPos, Size roiSize, short value)
		{
			int srcOffset = (srcPos.Y * srcSize.Width) + srcPos.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(roiSize.Width, roiSize.Height);
			IppStatus ippStatus = ippiAddC_16s_C1RSfs(srcPtr + srcOffset, srcSize.Width * 2, value, dstPtr + dstOffset, dstSize.Width * 2, ippRoiSize, 0);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}

		}

		[DllImport(ippiLibName, EntryPoint = @"ippiAddC_16u_C1RSfs")]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe IppStatus ippiAddC_16u_C1RSfs(ushort* pSrc, int srcStep, ushort value, ushort* pDst, int dstStep, IppiSize roiSize, int scaleFactor);

		/// <summary>
		/// Unsigned twin of the short overload with the same offset and step rules; sums saturate
		/// at 65535 rather than wrapping.
		/// </summary>
		public static unsafe void Add(ushort* srcPtr, Size srcSize, Point srcPos, ushort* dstPtr, Size dstSize, Point dstPos, Size roiSize, ushort value)
		{
			int srcOffset = (srcPos.Y * srcSize.Width) + srcPos.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(roiSize.Width, roiSize.Height);
			IppStatus ippStatus = ippiAddC_16u_C1RSfs(srcPtr + srcOffset, srcSize.Width * 2, value, dstPtr + dstOffset, dstSize.Width * 2, ippRoiSize, 0);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}

		}

		#endregion

		#region ipp5.2

		/// <summary>
		/// Chooses the element width from the runtime array type; signed and unsigned arrays of the
		/// same width share one branch and are reached through the matching cast. The value is
		/// truncated to the element width: 0x1234ABCD writes 0xCD into byte arrays, 0xABCD into
		/// 16-bit arrays and the full value into 32-bit arrays. start and length count elements.
		/// Any other array type throws before a native call is made.
		/// </summary>
		public static unsafe void Fill(uint value, Array array, int start, int length)
		{
			IppStatus ippStatus;
			Type arrayType = array.GetType();
			if (arrayType == typeof(byte[]) || arrayType == typeof(sbyte[]))
			{
				fixed (byte* p = (byte[])array)
				{
					ippStatus = ippsSet_8u((byte)(value & 0xFF), p + start, length);
				}
			}
			else if (arrayType == typeof(ushort[]) || arrayType == typeof(short[]))
			{
				fixed (short* p = (short[])array)
				{
					ippStatus = ippsSet_16s((short)(value & 0xFFFF), p + start , length);
				}
			}
			else if (arrayType == typeof(uint[]) || arrayType == typeof(int[]))
			{
				fixed (int* p = (int[])array)
				{
					ippStatus = ippsSet_32s((int)value, p + start, length);
				}
			}
			else
			{
				throw new NotImplementedException("arrayType:"+arrayType.Name);
			}
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}

		/// <summary>
		/// Same truncation as the indexed Fill, but it fills a rectangle of a row-major image whose
		/// row length is size.Width. Array types other than byte[], ushort[] and uint[] return
		/// without writing anything.
		/// </summary>
		public static void Fill(uint value, Array pixels, Size size, Rectangle rect)
		{
			Type pixelType = pixels.GetType();
			if (pixelType == typeof(byte[]))
			{
				Fill8((byte)(value & 0xFF), (byte[]) pixels, size, rect);
			}
			else if (pixelType == typeof(ushort[]))
			{
				Fill16((ushort)(value & 0xFFFF), (ushort[])pixels, size, rect);
			}
			else if (pixelType == typeof(uint[]))
			{
				Fill32(value, (uint[])pixels, size, rect);
			}

		}

		/// <summary>
		/// Dispatches on the declared image layout rather than the array type, so pixels must
		/// already have the array type that layout implies. Layouts without a branch return without
		/// writing anything.
		/// </summary>
		public static void Fill(ImageType imageType, uint backgroundValue, Array pixels, Size size, Rectangle rect)
		{
			if (imageType == ImageType.ByteGray)
			{
				Fill8((byte)(backgroundValue & 0xFF), (byte[])pixels, size, rect);
			}
			else if (imageType == ImageType.ShortGray)
			{
				Fill16((ushort)(backgroundValue & 0xFFFF), (ushort[])pixels, size, rect);
			}
			else if (imageType == ImageType.Byte3RGBPi)
			{
				FillRGBPi(backgroundValue, (byte[])pixels, size, rect);
			}
			else if (imageType == ImageType.Byte3RGBBi)
			{
				FillRGBBi(backgroundValue, (byte[])pixels, size, rect);
			}
			else if (imageType == ImageType.IntRGB || imageType == ImageType.IntARGB)
			{
				FillXRGB(backgroundValue, (uint[])pixels, size, rect);
			}

		}

		/// <summary>
		/// The offset counts bytes because each pixel is one byte. Example: rect (4,3) in a
		/// 100-wide image starts at 3*100+4 = 304, and the step is 100 bytes.
		/// </summary>
		private static unsafe void Fill8(byte backgroundValue, byte[] pixels, Size size, Rectangle rect)
		{
			IppiSize ippRoiSize = new IppiSize(rect.Width, rect.Height);
			int offset = (rect.Y * size.Width) + rect.X;
			fixed (byte* ptr = pixels)
			{
				IppStatus ippStatus = ippiSet_8u_C1R(backgroundValue, ptr + offset, size.Width, ippRoiSize);
				if (ippStatus != IppStatus.ippStsNoErr)
				{
					JLog.Error = ippGetStatusString(ippStatus);
				}
			}

		}

		/// <summary>
		/// Uses the signed 16-bit set because only the bit pattern matters: 0xFFFF becomes -1 as a
		/// short and is stored back as 0xFFFF. The offset counts ushort elements, and the step is
		/// width*2 bytes.
		/// </summary>
		private static unsafe void Fill16(ushort backgroundValue, ushort[] pixels, Size size, Rectangle rect)
		{
			IppiSize ippRoiSize = new IppiSize(rect.Width, rect.Height);
			int offset = (rect.Y * size.Width) + rect.X;
			fixed (ushort* ptr = pixels)
			{
				IppStatus ippStatus = ippiSet_16s_C1R((short)backgroundValue, (short*)(ptr + offset), size.Width * 2, ippRoiSize);
				if (ippStatus != IppStatus.ippStsNoErr)
				{
					JLog.Error = ippGetStatusString(ippStatus);
				}
			}

		}

		/// <summary>
		/// Same layout rule with 4-byte pixels: the offset counts uint elements and the step is
		/// width*4 bytes; the cast to int keeps the bit pattern.
		/// </summary>
		private static unsafe void Fill32(uint backgroundValue, uint[] pixels, Size size, Rectangle rect)
		{
			IppiSize ippRoiSize = new IppiSize(rect.Width, rect.Height);
			int offset = (rect.Y * size.Width) + rect.X;
			fixed (uint* ptr = pixels)
			{
				IppStatus ippStatus = ippiSet_32s_C1R((int)backgroundValue, (int*)(ptr + offset), size.Width * 4, ippRoiSize);
				if (ippStatus != IppStatus.ippStsNoErr)
				{
					JLog.Error = ippGetStatusString(ippStatus);
				}
			}

		}

		/// <summary>
		/// Pixel-interleaved RGB takes three bytes per pixel, so the pixel offset is multiplied by
		/// 3 for the byte pointer and the step is width*3. backgroundValue is read as 0x00RRGGBB,
		/// so 0x112233 becomes {0x11,0x22,0x33}, and its top byte is ignored.
		/// </summary>
		private static unsafe void FillRGBPi(uint backgroundValue, byte[] pixels, Size size, Rectangle rect)
		{
			byte[] color = new byte[3];
			color[0] = (byte)((backgroundValue >> 16) & 0xFF);
			color[1] = (byte)((backgroundValue >> 8) & 0xFF);
			color[2] = (byte)(backgroundValue & 0xFF);
			IppiSize ippRoiSize = new IppiSize(rect.Width, rect.Height);
			int offset = (rect.Y * size.Width) + rect.X;
			fixed (byte* ptr = pixels)
			{
				fixed (byte* valPtr = color)
				{
					IppStatus ippStatus = ippiSet_8u_C3R(valPtr, ptr + (offset * 3), size.Width * 3, ippRoiSize);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}

		}

		/// <summary>
		/// Color.FromArgb with three arguments sets alpha to 255, so the top byte of
		/// backgroundValue is discarded and every filled pixel gets alpha 255. The bytes are laid
		/// out B,G,R,A, so on a little-endian machine 0x00112233 is stored as 33 22 11 FF and reads
		/// back as the uint 0xFF112233. The offset counts uint elements.
		/// </summary>
		private static unsafe void FillXRGB(uint backgroundValue, uint[] pixels, Size size, Rectangle rect)
		{
			Color c = Color.FromArgb((byte)((backgroundValue >> 16) & 0xFF), (byte)((backgroundValue >> 8) & 0xFF), (byte)(backgroundValue & 0xFF));
			byte[] color = new byte[4];
			color[0] = c.B;
			color[1] = c.G;
			color[2] = c.R;
			color[3] = c.A;
			IppiSize ippRoiSize = new IppiSize(rect.Width, rect.Height);
			int offset = (rect.Y * size.Width) + rect.X;
			fixed (uint* ptr = pixels)
			{
				fixed (byte* valPtr = color)
				{
					IppStatus ippStatus = ippiSet_8u_C4R(valPtr, (byte*)(ptr + offset), size.Width * 4, ippRoiSize);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}
		}

		#endregion

		#region ipp5.3
		/// <summary>
		/// All three strategies take the same arguments. The source rectangle is fractional
		/// (RectangleD) and the destination rectangle is whole pixels; the mode is read at call
		/// time, so switching UsedResizeFunction affects the next call.
		/// </summary>
		public static void Resize(ImageType imageType, Array srcPixels, Size srcSize, int srcPixelDepth, RectangleD clippedSrcRect, Array dstPixels, Size dstSize, Rectangle clippedDstRect, InterpolationMethod interpolationMethod)
		{
			if(UsedResizeFunction == ResizeFunction.WarpAffine)
			{
				ResizeAffine(imageType, srcPixels, srcSize, srcPixelDepth, clippedSrcRect, dstPixels, dstSize, clippedDstRect, interpolationMethod);
			}
			else if(UsedResizeFunction == ResizeFunction.ResizeCenter)
			{
				ResizeCenter(imageType, srcPixels, srcSize, srcPixelDepth, clippedSrcRect, dstPixels, dstSize, clippedDstRect, interpolationMethod);
			}
			else
			{
				ResizeSqrPixel(imageType, srcPixels, srcSize, srcPixelDepth, clippedSrcRect, dstPixels, dstSize, clippedDstRect, interpolationMethod);
			}
		}

		/// <summary>
		/// The scale is destination size over source size, for example 50 source pixels into 200
		/// gives 4.0. The whole source image is the source ROI, so interpolation can read
		/// neighbours outside the clipped source rectangle. The destination pointer is moved to the
		/// clipped corner and the destination ROI is placed at the origin with the clipped size, so
		/// only the clipped region is written.
		/// </summary>
		private static unsafe void ResizeSqrPixel(ImageType imageType, Array srcPixels, Size srcSize, int srcPixelDepth, RectangleD clippedSrcRect, Array dstPixels, Size dstSize, Rectangle clippedDstRect, InterpolationMethod interpolationMethod)
		{
			Rectangle fullSrcRect = new Rectangle(0, 0, srcSize.Width, srcSize.Height);
			Rectangle fullDstRect = new Rectangle(0, 0, dstSize.Width, dstSize.Height);
			double srcToDstScaleX = clippedDstRect.Width / clippedSrcRect.Width;
			double srcToDstScaleY = clippedDstRect.Height / clippedSrcRect.Height;

			// Bicubic uses the special cubic code on versions above 5.2 and plain ippCubic
			// otherwise; bilinear maps to ippLinear and every other method falls to ippNearest.
			// ResizeCenter and ResizeAffine repeat this same choice.
			int interpolation;
			if (interpolationMethod.IsBiCubic)
			{
				interpolation = VersionNumber > 52 ? ippCubic2pB05C03 : (int)IppiHintAlg.ippCubic;
			}
			else if (interpolationMethod.IsBiLinear)
			{
				interpolation = (int)IppiHintAlg.ippLinear;
			}
			else  // Nearest Neighbor
			{
				interpolation = (int)IppiHintAlg.ippNearest;
			}

			// Counts pixels, not bytes: it is added directly to typed pointers, multiplied by 3
			// for the three-byte RGB layout, and applied to uint* for 4-byte pixels.
			int dstPixOffset = (clippedDstRect.Y * dstSize.Width) + clippedDstRect.X;

			// fullDstRect keeps its (0,0) origin and takes the clipped size, because the
			// destination pointer already points at the clipped corner.
			fullDstRect.Width = clippedDstRect.Width;
			fullDstRect.Height = clippedDstRect.Height;
			// IPP maps source x to x*scale + shift in destination coordinates relative to the
			// moved pointer. Example: clippedSrcRect.X = 10 and scale 2 give a shift of -21, so
			// source coordinate 10.5 lands on destination column 0 of the clipped region.
			double shiftX = -(clippedSrcRect.X + 0.5) * srcToDstScaleX;
			double shiftY = -(clippedSrcRect.Y + 0.5) * srcToDstScaleY;

			try
			{
				if (imageType == ImageType.ByteGray)
				{
					fixed (byte* srcPix = (byte[])srcPixels)
					{
						fixed (byte* dstPix = (byte[])dstPixels)
						{
							int bufSize;
							// A failed size query is only logged and the resize still runs. The
							// scratch buffer comes from ArrayFactory, stays pinned for the resize
							// and is handed back with ReUse after the fixed block.
							IppStatus ippStatus = ippiResizeSqrPixelGetBufSize(new IppiSize(clippedDstRect.Size), 1, interpolation, &bufSize);
							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
							byte[] buf = (byte[])ArrayFactory.Create(typeof(byte), bufSize);
							fixed (byte* bufP = buf)
							{
								ippStatus = ippiResizeSqrPixel_8u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width, new IppiRect(fullSrcRect),
									dstPix + dstPixOffset, dstSize.Width, new IppiRect(fullDstRect),
									srcToDstScaleX, srcToDstScaleY, shiftX, shiftY, interpolation, bufP);

								if (ippStatus != IppStatus.ippStsNoErr)
								{
									JLog.Error = ippGetStatusString(ippStatus);
								}
								// Cubic kernels can overshoot, so the result is clamped in place
								// (same source and destination) to (1 << srcPixelDepth) - 1; for
								// an 8-bit depth that is 255 and cuts nothing. Only the upper
								// bound is applied.
								if (interpolationMethod.IsBiCubic)
								{
									//limit values to destination bits
									ippStatus = ippiThreshold_GT_8u_C1R(dstPix + dstPixOffset, dstSize.Width, dstPix + dstPixOffset, dstSize.Width,
										new IppiSize(clippedDstRect.Width, clippedDstRect.Height), (byte)((1 << srcPixelDepth) - 1));
									if (ippStatus != IppStatus.ippStsNoErr)
									{
										JLog.Error = ippGetStatusString(ippStatus);
									}
								}
							}
							ArrayFactory.ReUse(buf);
						}
					}
				}
				else if (imageType == ImageType.ShortGray)
				{
					fixed (ushort* srcPix = (ushort[])srcPixels)
					{
						fixed (ushort* dstPix = (ushort[])dstPixels)
						{
							int bufSize;
							IppStatus ippStatus = ippiResizeSqrPixelGetBufSize(new IppiSize(clippedDstRect.Size), 1, interpolation, &bufSize);
							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
							byte[] buf = (byte[])ArrayFactory.Create(typeof(byte), bufSize);
							fixed (byte* bufP = buf)
							{
								// Row steps are doubled for 16-bit samples, while dstPixOffset is
								// added to the ushort* and so counts elements.
								ippStatus = ippiResizeSqrPixel_16u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width * 2, new IppiRect(fullSrcRect),
									dstPix + dstPixOffset, dstSize.Width * 2, new IppiRect(fullDstRect),
									srcToDstScaleX, srcToDstScaleY, shiftX, shiftY, interpolation, bufP);

								if (ippStatus != IppStatus.ippStsNoErr)
								{
									JLog.Error = ippGetStatusString(ippStatus);
								}
								// Example: srcPixelDepth 12 gives a limit of 4095, so overshoot
								// from cubic interpolation above 4095 is cut back to 4095 even
								// though the storage could hold 65535.
								if (interpolationMethod.IsBiCubic)
								{
									//limit values to destination bits
									ippStatus = ippiThreshold_GT_16u_C1R(dstPix + dstPixOffset, dstSize.Width * 2, dstPix + dstPixOffset, dstSize.Width * 2,
										new IppiSize(clippedDstRect.Width, clippedDstRect.Height), (ushort)((1 << srcPixelDepth) - 1));
									if (ippStatus != IppStatus.ippStsNoErr)
									{
										JLog.Error = ippGetStatusString(ippStatus);
									}
								}
							}
							ArrayFactory.ReUse(buf);
						}
					}
				}
				else if (imageType == ImageType.Byte3RGBPi)
				{
					fixed (byte* srcPix = (byte[])srcPixels)
					{
						fixed (byte* dstPix = (byte[])dstPixels)
						{
							int bufSize;
							// Three channels are requested for the scratch buffer here; this
							// layout gets no clamp after a bicubic resize.
							IppStatus ippStatus = ippiResizeSqrPixelGetBufSize(new IppiSize(clippedDstRect.Size), 3, interpolation, &bufSize);
							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
							byte[] buf = (byte[])ArrayFactory.Create(typeof(byte), bufSize);
							fixed (byte* bufP = buf)
							{
								ippStatus = ippiResizeSqrPixel_8u_C3R(srcPix, new IppiSize(srcSize), srcSize.Width * 3, new IppiRect(fullSrcRect),
									dstPix + dstPixOffset * 3, dstSize.Width * 3, new IppiRect(fullDstRect),
									srcToDstScaleX, srcToDstScaleY, shiftX, shiftY, interpolation, bufP);

								if (ippStatus != IppStatus.ippStsNoErr)
								{
									JLog.Error = ippGetStatusString(ippStatus);
								}
							}
							ArrayFactory.ReUse(buf);
						}
					}
				}
				else if (imageType == ImageType.IntRGB || imageType == ImageType.IntARGB)
				{
					// Packed 32-bit pixels go through the AC4 form, which interpolates three
					// colour channels and does not process the fourth byte; the buffer query asks
					// for 4 channels.
					fixed (uint* srcPix = (uint[])srcPixels)
					{
						fixed (uint* dstPix = (uint[])dstPixels)
						{
							int bufSize;
							IppStatus ippStatus = ippiResizeSqrPixelGetBufSize(new IppiSize(clippedDstRect.Size), 4, interpolation, &bufSize);
							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
							byte[] buf = (byte[])ArrayFactory.Create(typeof(byte), bufSize);
							fixed (byte* bufP = buf)
							{
								ippStatus = ippiResizeSqrPixel_8u_AC4R((byte*)srcPix, new IppiSize(srcSize), srcSize.Width * 4, new IppiRect(fullSrcRect),
									(byte*)(dstPix + dstPixOffset), dstSize.Width * 4, new IppiRect(fullDstRect),
									srcToDstScaleX, srcToDstScaleY, shiftX, shiftY, interpolation, bufP);

								if (ippStatus != IppStatus.ippStsNoErr)
								{
									JLog.Error = ippGetStatusString(ippStatus);
								}
							}
							ArrayFactory.ReUse(buf);
						}
					}
				}
				else
				{
					// Layouts with no branch here, such as Byte3RGBBi, throw, and the catch below
					// turns that into a log entry.
					throw new NotImplementedException("imageType:" + imageType);
				}
			}
			catch (Exception e)
			{
				// Every failure, native or managed, is logged together with the sizes and
				// rectangles and is not rethrown, so the caller returns normally.
				JLog.Error = e;
				JLog.Info = Msg.Format("srcSize", srcSize);
				JLog.Info = Msg.Format("fullSrcRect", fullSrcRect);
				JLog.Info = Msg.Format("clippedSrcRect", clippedSrcRect);
				JLog.Info = Msg.Format("dstSize", dstSize);
				JLog.Info = Msg.Format("clippedDstRect", clippedDstRect);
			}


		}

		/// <summary>
		/// Despite its name, srcToDstScaleX here is source over destination, and its inverse
		/// (destination over source) is what the native call receives as the factor. Example: a
		/// clipped source width of 100 and a destination width of 400 give 0.25 and 4.0. The centre
		/// is X + 0.5 + W/2, so X = 10 and W = 100 give 60.5.
		/// </summary>
		private static unsafe void ResizeCenter(ImageType imageType, Array srcPixels, Size srcSize, int srcPixelDepth, RectangleD clippedSrcRect, Array dstPixels, Size dstSize, Rectangle clippedDstRect, InterpolationMethod interpolationMethod)
		{
			Rectangle fullSrcRect = new Rectangle(0, 0, srcSize.Width, srcSize.Height);

			double srcToDstScaleX = (double)clippedSrcRect.Width / (double)clippedDstRect.Width;
			double srcToDstScaleY = (double)clippedSrcRect.Height / (double)clippedDstRect.Height;
			double dstToSrcScaleX = 1.0 / srcToDstScaleX;
			double dstToSrcScaleY = 1.0 / srcToDstScaleY;
			double srcCenterX = (double)clippedSrcRect.X + 0.5 + (double)clippedSrcRect.Width / 2;
			double srcCenterY = (double)clippedSrcRect.Y + 0.5 + (double)clippedSrcRect.Height / 2;
			int interpolation;
			if (interpolationMethod.IsBiCubic)
			{
				interpolation = VersionNumber > 52 ? ippCubic2pB05C03 : (int)IppiHintAlg.ippCubic;
			}
			else if (interpolationMethod.IsBiLinear)
			{
				interpolation = (int)IppiHintAlg.ippLinear;
			}
			else  // Nearest Neighbor
			{
				interpolation = (int)IppiHintAlg.ippNearest;
			}

			// Same pixel-count offset as in ResizeSqrPixel; it is scaled by 3 for interleaved RGB
			// and added per plane for planar RGB.
			int dstPixOffset = (clippedDstRect.Y * dstSize.Width) + clippedDstRect.X;

			try
			{
				if (imageType == ImageType.ByteGray)
				{
					fixed (byte* srcPix = (byte[])srcPixels)
					{
						fixed (byte* dstPix = (byte[])dstPixels)
						{
							IppStatus ippStatus = ippiResizeCenter_8u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width, new IppiRect(fullSrcRect),
								dstPix + dstPixOffset, dstSize.Width, new IppiSize(clippedDstRect.Size), dstToSrcScaleX, dstToSrcScaleY, srcCenterX, srcCenterY, interpolation);

							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
						}
					}
				}
				else if (imageType == ImageType.ShortGray)
				{
					fixed (ushort* srcPix = (ushort[])srcPixels)
					{
						fixed (ushort* dstPix = (ushort[])dstPixels)
						{
							IppStatus ippStatus = ippiResizeCenter_16u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width * 2, new IppiRect(fullSrcRect),
								dstPix + dstPixOffset, dstSize.Width * 2, new IppiSize(clippedDstRect.Size), dstToSrcScaleX, dstToSrcScaleY, srcCenterX, srcCenterY, interpolation);

							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
						}
					}
				}
				else if (imageType == ImageType.Byte3RGBPi)
				{
					fixed (byte* srcPix = (byte[])srcPixels)
					{
						fixed (byte* dstPix = (byte[])dstPixels)
						{
							IppStatus ippStatus = ippiResizeCenter_8u_C3R(srcPix, new IppiSize(srcSize), srcSize.Width * 3, new IppiRect(fullSrcRect),
								dstPix + dstPixOffset * 3, dstSize.Width * 3, new IppiSize(clippedDstRect.Size), dstToSrcScaleX, dstToSrcScaleY, srcCenterX, srcCenterY, interpolation);

							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
						}
					}
				}
				else if (imageType == ImageType.Byte3RGBBi)
				{
					// Planar RGB stores three full planes back to back, so plane i starts at base
					// + i*W*H; a 640x480 source has planes at 0, 307200 and 614400 bytes. The
					// plane addresses are written into pinned int arrays that the planar call
					// reads.
					int[] srcPlane = new int[3];
					int[] dstPlane = new int[3];
					fixed (byte* srcPix = (byte[])srcPixels)
					{
						fixed (byte* dstPix = (byte[])dstPixels)
						{
							fixed (int* srcP = srcPlane)
							{
								fixed (int* dstP = dstPlane)
								{
									for (int i = 0; i < 3; i++)
									{
										srcPlane[i] = ((int)(srcPix)) + i * srcSize.Width * srcSize.Height;
										// Destination planes are spaced by the full destination
										// area, and each plane is advanced by the same pixel
										// offset.
										dstPlane[i] = ((int)(dstPix)) + i * dstSize.Width * dstSize.Height + dstPixOffset;
									}

									// The step is one plane's row width, since each plane holds
									// one byte per pixel; the destination planes already include
									// the clipped offset.
									IppStatus ippStatus = ippiResizeCenter_8u_P3R(srcP, new IppiSize(srcSize), srcSize.Width, new IppiRect(fullSrcRect),
										dstP, dstSize.Width, new IppiSize(clippedDstRect.Size), dstToSrcScaleX, dstToSrcScaleY, srcCenterX, srcCenterY, interpolation);

									if (ippStatus != IppStatus.ippStsNoErr)
									{
										JLog.Error = ippGetStatusString(ippStatus);
									}
								}
							}
						}
					}
				}
				else if (imageType == ImageType.IntRGB || imageType == ImageType.IntARGB)
				{
					fixed (uint* srcPix = (uint[])srcPixels)
					{
						fixed (uint* dstPix = (uint[])dstPixels)
						{
							IppStatus ippStatus = ippiResizeCenter_8u_AC4R((byte*)srcPix, new IppiSize(srcSize), srcSize.Width * 4, new IppiRect(fullSrcRect),
								(byte*)(dstPix + dstPixOffset), dstSize.Width * 4, new IppiSize(clippedDstRect.Size), dstToSrcScaleX, dstToSrcScaleY, srcCenterX, srcCenterY, interpolation);

							if (ippStatus != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippStatus);
							}
						}
					}
				}
				else
				{
					throw new NotImplementedException("imageType:" + imageType);
				}
			}
			catch (Exception e)
			{
				JLog.Error = e;
				JLog.Info = Msg.Format("srcSize", srcSize);
				JLog.Info = Msg.Format("fullSrcRect", fullSrcRect);
				JLog.Info = Msg.Format("clippedSrcRect", clippedSrcRect);
				JLog.Info = Msg.Format("dstSize", dstSize);
				JLog.Info = Msg.Format("clippedDstRect", clippedDstRect);
			}


		}

		/// <summary>
		/// The six coefficients form a 2x3 row-major matrix, x' = sx*x + tx and y' = sy*y + ty,
		/// with no rotation or shear. Unlike the other two strategies, the destination pointer is
		/// not moved, so the shift carries clippedDstRect's position. Example: source X 10, scale 2
		/// and destination X 5 give -20 - 0.5 + 5 = -15.5. The native call receives the whole
		/// destination image as its ROI.
		/// </summary>
		public static unsafe void ResizeAffine(ImageType imageType, Array srcPixels, Size srcSize, int srcPixelDepth, RectangleD clippedSrcRect, Array dstPixels, Size dstSize, Rectangle clippedDstRect, InterpolationMethod interpolationMethod)
		{
			Rectangle fullSrcRect = new Rectangle(0, 0, srcSize.Width, srcSize.Height);
			Rectangle fullDstRect = new Rectangle(0, 0, dstSize.Width, dstSize.Height);

			double srcToDstScaleX = (double)clippedDstRect.Width / (double)clippedSrcRect.Width;
			double srcToDstScaleY = (double)clippedDstRect.Height / (double)clippedSrcRect.Height;
			double srcToDstShiftX = -((double)clippedSrcRect.X) * srcToDstScaleX - 0.5 + (double)clippedDstRect.X;
			double srcToDstShiftY = -((double)clippedSrcRect.Y) * srcToDstScaleY - 0.5 + (double)clippedDstRect.Y;

			double[] coeffs =
				{
					srcToDstScaleX,
					0.0,
					srcToDstShiftX,
					0.0,
					srcToDstScaleY,
					srcToDstShiftY
				};
			int interpolation;
			if (interpolationMethod.IsBiCubic)
			{
				interpolation = VersionNumber > 52 ? ippCubic2pB05C03 : (int)IppiHintAlg.ippCubic;
			}
			else if (interpolationMethod.IsBiLinear)
			{
				interpolation = (int)IppiHintAlg.ippLinear;
			}
			else  // Nearest Neighbor
			{
				interpolation = (int)IppiHintAlg.ippNearest;
			}

			try
			{
				IppStatus ippStatus;
				// The coefficient array stays pinned across whichever branch runs, and the status
				// is checked once after the branch.
				fixed (double* ptr = coeffs)
				{
					if (imageType == ImageType.ByteGray)
					{
						fixed (byte* srcPix = (byte[])srcPixels)
						{
							fixed (byte* dstPix = (byte[])dstPixels)
							{
								ippStatus = ippiWarpAffine_8u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width, new IppiRect(fullSrcRect),
									dstPix, dstSize.Width, new IppiRect(fullDstRect), ptr, interpolation);
							}
						}
					}
					else if (imageType == ImageType.ShortGray)
					{
						fixed (ushort* srcPix = (ushort[])srcPixels)
						{
							fixed (ushort* dstPix = (ushort[])dstPixels)
							{
								ippStatus = ippiWarpAffine_16u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width * 2, new IppiRect(fullSrcRect),
									dstPix, dstSize.Width * 2, new IppiRect(fullDstRect), ptr, interpolation);
							}
						}
					}
					else if (imageType == ImageType.Byte3RGBPi)
					{
						fixed (byte* srcPix = (byte[])srcPixels)
						{
							fixed (byte* dstPix = (byte[])dstPixels)
							{
								ippStatus = ippiWarpAffine_8u_C3R(srcPix, new IppiSize(srcSize), srcSize.Width * 3, new IppiRect(fullSrcRect),
									dstPix, dstSize.Width * 3, new IppiRect(fullDstRect), ptr, interpolation);
							}
						}
					}
					else if (imageType == ImageType.IntRGB || imageType == ImageType.IntARGB)
					{
						fixed (uint* srcPix = (uint[])srcPixels)
						{
							fixed (uint* dstPix = (uint[])dstPixels)
							{
								ippStatus = ippiWarpAffine_8u_AC4R((byte*)srcPix, new IppiSize(srcSize), srcSize.Width * 4, new IppiRect(fullSrcRect),
									(byte*)dstPix, dstSize.Width * 4, new IppiRect(fullDstRect), ptr, interpolation);
							}
						}
					}
					else
					{
						throw new NotImplementedException("imageType:" + imageType);
					}
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}
			catch(Exception e)
			{
				JLog.Error = e;
				JLog.Info = Msg.Format("srcSize", srcSize);
				JLog.Info = Msg.Format("fullSrcRect", fullSrcRect);
				JLog.Info = Msg.Format("clippedSrcRect", clippedSrcRect);
				JLog.Info = Msg.Format("dstSize", dstSize);
				JLog.Info = Msg.Format("clippedDstRect", clippedDstRect);
			}

		}

		/// <summary>
		/// Angle and shifts are passed to IPP unchanged, and both images are used whole as ROIs.
		/// Unlike the resize paths, bicubic always uses plain ippCubic whatever the version, and
		/// only the two grey layouts are handled.
		/// </summary>
		public static unsafe void Rotate(ImageType imageType, Array srcPixels, Size srcSize, int srcPixelDepth,
			Array dstPixels, Size dstSize, double angle, double xShift, double yShift, InterpolationMethod interpolationMethod)
		{
			Rectangle fullSrcRect = new Rectangle( 0,0, srcSize.Width, srcSize.Height);
			Rectangle dstRect = new Rectangle(0, 0, dstSize.Width, dstSize.Height);
			int interpolation;
			if (interpolationMethod.IsBiCubic)
			{
				interpolation = (int)IppiHintAlg.ippCubic;
			}
			else if (interpolationMethod.IsBiLinear)
			{
				interpolation = (int)IppiHintAlg.ippLinear;
			}
			else  // Nearest Neighbor
			{
				interpolation = (int)IppiHintAlg.ippNearest;
			}

			try
			{
				IppStatus ippStatus;
				if (imageType == ImageType.ByteGray)
				{
					fixed (byte* srcPix = (byte[])srcPixels)
					{
						fixed (byte* dstPix = (byte[])dstPixels)
						{
							ippStatus = ippiRotate_8u_C1R((byte*)srcPix, new IppiSize(srcSize), srcSize.Width, new IppiRect(fullSrcRect),
								dstPix, dstSize.Width, new IppiRect(dstRect), angle, xShift, yShift, interpolation);
						}
					}
				}
				else if (imageType == ImageType.ShortGray)
				{
					fixed (ushort* srcPix = (ushort[])srcPixels)
					{
						fixed (ushort* dstPix = (ushort[])dstPixels)
						{
							ippStatus = ippiRotate_16u_C1R(srcPix, new IppiSize(srcSize), srcSize.Width * 2, new IppiRect(fullSrcRect),
								dstPix, dstSize.Width * 2, new IppiRect(dstRect), angle, xShift, yShift, interpolation);
						}
					}
				}
				else
				{
					throw new NotImplementedException("imageType:" + imageType);
				}
				if (ippStatus != IppStatus.ippStsNoErr)
				{
					JLog.Error = ippGetStatusString(ippStatus);
				}
			}
			catch (Exception e)
			{
				JLog.Error = e;
			}
		}

		#endregion

		#region ipp5.2

		/// <summary>
		/// Pins all three arrays and forwards to the pointer overload, so the pointers are valid
		/// only for that call.
		/// </summary>
		public static unsafe void MergeXRGB(uint[] superPixels, Size superSize, Point superPos,
			uint[] underPixels, Size underSize, Point underPos,
			uint[] dstPixels, Size dstSize, Point dstPos, Size roiSize,
			Color colorKey, float alpha)
		{
			fixed (uint* und = underPixels)
			{
				fixed (uint* supA = superPixels)
				{
					fixed (uint* dst = dstPixels)
					{
						MergeXRGB(supA, superSize, superPos, und, underSize, underPos,
							dst, dstSize, dstPos, roiSize,
							colorKey, alpha);
					}
				}
			}
		}


		/// <summary>
		/// Offsets count uint elements and steps are width*4 bytes. alpha in 0..1 becomes a byte
		/// weight and the under image gets the complement, so the weights sum to 255: 0.5 gives
		/// 127.5, which Math.Round takes to the even 128, leaving 127. An empty colorKey
		/// (Color.Empty) selects plain constant-alpha blending.
		/// </summary>
		public static unsafe void MergeXRGB(uint* superPtr, Size superSize, Point superPos,
			uint* underPtr, Size underSize, Point underPos,
			uint* dstPtr, Size dstSize, Point dstPos, Size roiSize,
			Color colorKey, float alpha)
		{
			int underOffset = (underPos.Y * underSize.Width) + underPos.X;
			int superOffset = (superPos.Y * superSize.Width) + superPos.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(roiSize.Width, roiSize.Height);
			byte superAlpha = (byte)Math.Round(255.0f * alpha);
			byte underAlpha = (byte)(255 - superAlpha);
			if (colorKey.IsEmpty)
			{
				IppStatus ippStatus = ippiAlphaCompC_8u_AC4R((byte*)(superPtr + superOffset), superSize.Width * 4, superAlpha,
					(byte*)(underPtr + underOffset), underSize.Width * 4, underAlpha,
					(byte*)(dstPtr + dstOffset), dstSize.Width * 4, ippRoiSize, IppiAlphaType.ippAlphaPlus);
				if (ippStatus != IppStatus.ippStsNoErr)
				{
					JLog.Error = ippGetStatusString(ippStatus);
				}
			}
			else
			{
				// Versions from 5.3 on do keying and blending in one call; the key's ARGB int is
				// passed by address, so the native code reads its bytes in memory order.
				if (VersionNumber > 52)
				{
					int colorVal = colorKey.ToArgb();
					IppStatus ippStatus = ippiAlphaCompColorKey_8u_AC4R((byte*)(superPtr + superOffset), superSize.Width * 4, superAlpha,
						(byte*)(underPtr + underOffset), underSize.Width * 4, underAlpha,
						(byte*)(dstPtr + dstOffset), dstSize.Width * 4, ippRoiSize,
						(byte*)&colorVal, IppiAlphaType.ippAlphaPlus);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
					return;
				}
				//IPP 5.0 -> needing 2 interations
				int colKey = colorKey.ToArgb();
				int ippDataSize = roiSize.Width * roiSize.Height * 4;
				byte[] ippSuperColKey = (byte[])ArrayFactory.Create(typeof(byte), ippDataSize);
				fixed (byte* supColKey = ippSuperColKey)
				{
					IppStatus ippStatus = ippiCompColorKey_8u_C4R((byte*)(superPtr + superOffset), superSize.Width * 4, (byte*)(underPtr + underOffset), underSize.Width * 4,
						supColKey, roiSize.Width * 4, ippRoiSize, (byte*)&colKey);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}

					ippStatus = ippiAlphaCompC_8u_AC4R(supColKey, roiSize.Width * 4, superAlpha,
						(byte*)(underPtr + underOffset), underSize.Width * 4, underAlpha,
						(byte*)(dstPtr + dstOffset), dstSize.Width * 4, ippRoiSize, IppiAlphaType.ippAlphaPlus);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
				ArrayFactory.ReUse(ippSuperColKey);
			}
		}


		/// <summary>
		/// Blends with each superimposed pixel's own alpha (ippAlphaOver) instead of a constant
		/// weight; offsets count uint elements and steps are width*4.
		/// </summary>
		public static unsafe void MergeARGB(uint* superPtr, Size superSize, Point superPos,
			uint* underPtr, Size underSize, Point underPos,
			uint* dstPtr, Size dstSize, Point dstPos, Size roiSize)
		{
			int underOffset = (underPos.Y * underSize.Width) + underPos.X;
			int superOffset = (superPos.Y * superSize.Width) + superPos.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(roiSize.Width, roiSize.Height);
			IppStatus ippStatus = ippiAlphaComp_8u_AC4R((byte*)(superPtr + superOffset), superSize.Width * 4,
						(byte*)(underPtr + underOffset), underSize.Width * 4,
						(byte*)(dstPtr + dstOffset), dstSize.Width * 4, ippRoiSize, IppiAlphaType.ippAlphaOver);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}

		/// <summary>
		/// One-byte pixels, so element offsets equal byte offsets and the steps are the plain
		/// widths; the alpha weights are derived as in MergeXRGB.
		/// </summary>
		public static unsafe void Merge8(byte * superPtr, Size superSize, Point superPos, 
			byte* underPtr, Size underSize, Point underPos, 
			byte* dstPtr, Size dstSize, Point dstPos, Size roiSize,
			float alpha)
		{
			int underOffset = (underPos.Y * underSize.Width) + underPos.X;
			int superOffset = (superPos.Y * superSize.Width) + superPos.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(roiSize.Width, roiSize.Height);
			byte superAlpha = (byte)Math.Round(255.0f * alpha);
			byte underAlpha = (byte)(255 - superAlpha);
			IppStatus ippStatus = ippiAlphaCompC_8u_C1R(superPtr + superOffset, superSize.Width, superAlpha,
				underPtr + underOffset, underSize.Width, underAlpha,
				dstPtr + dstOffset, dstSize.Width, ippRoiSize, IppiAlphaType.ippAlphaPlus);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}


		/// <summary>
		/// The weights use the 16-bit range: alpha 0.5 gives 32767.5, which rounds to the even
		/// 32768, leaving 32767 for the under image. The row steps are doubled.
		/// </summary>
		public static unsafe void Merge16(ushort* superPtr, Size superSize, Point superPos,
			ushort* underPtr, Size underSize, Point underPos,
			ushort* dstPtr, Size dstSize, Point dstPos, Size roiSize,
			float alpha)
		{
			int underOffset = (underPos.Y * underSize.Width) + underPos.X;
			int superOffset = (superPos.Y * superSize.Width) + superPos.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(roiSize.Width, roiSize.Height);
			ushort superAlpha = (ushort)Math.Round(65535.0f * alpha);
			ushort underAlpha = (ushort)(65535 - superAlpha);
			IppStatus ippStatus = ippiAlphaCompC_16u_C1R(superPtr + superOffset, superSize.Width*2, superAlpha,   
				underPtr + underOffset, underSize.Width*2, underAlpha,   
				dstPtr + dstOffset, dstSize.Width*2, ippRoiSize, IppiAlphaType.ippAlphaPlus);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus); 
			}
		}




		/// <summary>
		/// srcDepth is passed as the palette bit size, so lut must hold 2^srcDepth entries (256 for
		/// depth 8). The destination area starts at dstPos and has the size of srcRect.
		/// </summary>
		public static unsafe void LookUp8To8(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (byte* s = (byte[])srcPixels)
			{
				fixed (byte* d = (byte[])dstPixels)
				{
					fixed (byte* l = (byte[])lut)
					{
						IppStatus ippStatus = ippiLUTPalette_8u_C1R(s + srcOffset, srcSize.Width, d + dstOffset, dstSize.Width, ippRoiSize, l, srcDepth);
						if (ippStatus != IppStatus.ippStsNoErr)
						{
							JLog.Error = ippGetStatusString(ippStatus);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pins the destination and forwards with a pitch of width*4 bytes, because each
		/// destination pixel is a 4-byte uint.
		/// </summary>
		public static unsafe void LookUp8To32(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			fixed (uint* d = (uint[])dstPixels)
			{
				LookUp8To32(srcPixels, srcSize, srcDepth, srcRect, d, dstSize.Width * 4, dstPos, lut);
			}
		}

		/// <summary>
		/// The destination offset is computed in bytes and added after casting to byte*: dstPos
		/// (3,2) with a pitch of 4096 gives 2*4096 + 12 = 8204. The source offset counts bytes
		/// directly because source pixels are one byte.
		/// </summary>
		public static unsafe void LookUp8To32(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			uint* dstPtr, int dstPitchInBytes, Point dstPos, Array lut)
		{
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstPitchInBytes) + (dstPos.X * 4);
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (byte* s = (byte[])srcPixels)
			{
				fixed (uint* l = (uint[])lut)
				{
					IppStatus ippStatus = ippiLUTPalette_8u32u_C1R(s + srcOffset, srcSize.Width, (uint*)((byte*)dstPtr + dstOffset),
						dstPitchInBytes, ippRoiSize, l, srcDepth);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}
		}

		/// <summary>
		/// Offsets count ushort elements and steps are doubled. A 12-bit source needs a 4096-entry
		/// lut.
		/// </summary>
		public static unsafe void LookUp16To16(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (ushort* s = (ushort[])srcPixels)
			{
				fixed (ushort* d = (ushort[])dstPixels)
				{
					fixed (ushort* l = (ushort[])lut)
					{
						IppStatus ippStatus = ippiLUTPalette_16u_C1R(s + srcOffset, srcSize.Width * 2, d + dstOffset, dstSize.Width * 2, ippRoiSize, l, srcDepth);
						if (ippStatus != IppStatus.ippStsNoErr)
						{
							JLog.Error = ippGetStatusString(ippStatus);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the source step is doubled; the destination is one byte per pixel, so its step is
		/// the plain width.
		/// </summary>
		public static unsafe void LookUp16To8(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (ushort* s = (ushort[])srcPixels)
			{
				fixed (byte* d = (byte[])dstPixels)
				{
					fixed (byte* l = (byte[])lut)
					{
						IppStatus ippStatus = ippiLUTPalette_16u8u_C1R(s + srcOffset, srcSize.Width * 2, d + dstOffset, dstSize.Width, ippRoiSize, l, srcDepth);
						if (ippStatus != IppStatus.ippStsNoErr)
						{
							JLog.Error = ippGetStatusString(ippStatus);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same pin-and-forward shape as the 8-bit variant, with a pitch of width*4 bytes.
		/// </summary>
		public static unsafe void LookUp16To32(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			fixed (uint* d = (uint[])dstPixels)
			{
				LookUp16To32(srcPixels, srcSize, srcDepth, srcRect, d, dstSize.Width * 4, dstPos, lut);
			}
		}

		/// <summary>
		/// Same byte-offset destination handling as the 8-bit pointer overload; only the source
		/// samples are 16-bit, so the source step is width*2.
		/// </summary>
		public static unsafe void LookUp16To32(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			uint* dstPtr, int dstPitchInBytes, Point dstPos, Array lut)
		{
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstPitchInBytes) + (dstPos.X * 4);
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (ushort* s = (ushort[])srcPixels)
			{
				fixed (uint* l = (uint[])lut)
				{
					IppStatus ippStatus = ippiLUTPalette_16u32u_C1R(s + srcOffset, srcSize.Width * 2, (uint*)((byte*)dstPtr + dstOffset), dstPitchInBytes, ippRoiSize, l, srcDepth);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}
		}

		/// <summary>
		/// Splits each packed uint entry by reading its four bytes in memory order into the B, G, R
		/// and A tables, so on a little-endian machine 0xAARRGGBB yields lutR[i] = 0xRR. All four
		/// tables come from ArrayFactory, and the caller hands them back with ReUse.
		/// </summary>
		private static unsafe void CreateRGBLuts(uint[] lut, out byte[] lutA, out byte[] lutR, out byte[] lutG, out byte[] lutB)
		{
			int nrLutEntries = lut.Length;
			lutA = (byte[])ArrayFactory.Create(typeof(byte), nrLutEntries);
			lutR = (byte[])ArrayFactory.Create(typeof(byte), nrLutEntries);
			lutG = (byte[])ArrayFactory.Create(typeof(byte), nrLutEntries);
			lutB = (byte[])ArrayFactory.Create(typeof(byte), nrLutEntries);
			fixed (uint* cLut = lut)
			{
				byte* tempPtr = (byte*)cLut;
				for (int i = 0; i < nrLutEntries; i++)
				{
					lutB[i] = *(tempPtr++);
					lutG[i] = *(tempPtr++);
					lutR[i] = *(tempPtr++);
					lutA[i] = *(tempPtr++);
				}
			}
		}

		/// <summary>
		/// The source is three bytes per pixel, so its pixel offset is multiplied by 3, while the
		/// destination offset counts uint elements. Only 8-bit sources are expected, as the assert
		/// states. A null lut selects the shared identity table for every channel.
		/// </summary>
		public static unsafe void LookUpRGBToXRGB(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			JLog.Assert = srcDepth == 8;

			byte[] lutA, lutR, lutG, lutB;
			if (lut != null)
			{
				CreateRGBLuts((uint[])lut, out lutA, out lutR, out lutG, out lutB);
			}
			else
			{
				lutA = lutR = lutG = lutB = UnityLut;
			}
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstSize.Width) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (byte* s = (byte[])srcPixels)
			{
				fixed (uint* d = (uint[])dstPixels)
				{
					fixed (byte* r = lutR, g = lutG, b = lutB)
					{
						//necessary to "swap" lut:  from BGR -> A BGR order
						byte*[] lutPointer = new byte*[] { b, g, r, };
						fixed (byte** pLUT = lutPointer)
						{
							// Versions from 6.0 on do the lookup and the byte reorder in one call.
							// Older versions run the plain palette call and then ARGB2BGRA over
							// the rectangle written (dstPos with srcRect's size). Both paths fill
							// the fourth byte with the constant alpha 255.
							if (VersionNumber >= 60)
							{
								int alphaVal = 255;
								IppStatus ippStatus = ippiLUTPaletteSwap_8u_C3A0C4R((byte*)(s + srcOffset * 3), srcSize.Width * 3, alphaVal,
									(byte*)(d + dstOffset), dstSize.Width * 4,
									ippRoiSize, pLUT, srcDepth);
								if (ippStatus != IppStatus.ippStsNoErr)
								{
									JLog.Error = ippGetStatusString(ippStatus);
								}

							}
							else
							{
								int alphaVal = 255;
								IppStatus ippStatus = ippiLUTPalette_8u_C3A0C4R((byte*)(s + srcOffset * 3), srcSize.Width * 3, alphaVal,
									(byte*)(d + dstOffset), dstSize.Width * 4, 
									ippRoiSize, pLUT, srcDepth);
								if (ippStatus != IppStatus.ippStsNoErr)
								{
									JLog.Error = ippGetStatusString(ippStatus);
								}

								ARGB2BGRA((uint[])dstPixels, dstSize, new Rectangle(dstPos, srcRect.Size));
							}

						}
					}
				}
			}
			// Only tables built by CreateRGBLuts are handed back; the shared UnityLut must not
			// reach ArrayFactory.ReUse.
			if (lut != null)
			{
				ArrayFactory.ReUse(lutA);
				ArrayFactory.ReUse(lutR);
				ArrayFactory.ReUse(lutG);
				ArrayFactory.ReUse(lutB);
			}

		}

		/// <summary>
		/// Pins the destination and forwards with a pitch of width*4 bytes to the pointer-based
		/// overload.
		/// </summary>
		public static unsafe void LookUpXRGBToXRGB(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			fixed (uint* d = (uint[])dstPixels)
			{
				LookUpXRGBToXRGB(srcPixels, srcSize, srcRect, d, dstSize.Width * 4, dstPos, lut);
			}
		}


		#endregion

		#region ipp5.0

		/// <summary>
		/// Always throws; none of its parameters are used.
		/// </summary>
		public static void AddSubtract16(ushort[] addPixels, ushort[] subPixels, ushort[] dstPixels,
			float addFactor, float subFactor, uint offset,
			Size srcSize, int srcDepth, Rectangle srcRect,
			Size dstSize, Point dstPos)
		{
			throw new NotImplementedException("maybe in IPP7.0");
		}

		#endregion

		#region ipp4.1

		/// <summary>
		/// One byte per pixel, so the row pitch passed on is simply the image width.
		/// </summary>
		public static unsafe void Copy8To8(byte[] srcPixels, Size srcSize, Rectangle srcRect,
			byte[] dstPixels, Size dstSize, Point dstPos)
		{
			fixed (byte* src = srcPixels)
			{
				fixed (byte* dst = dstPixels)
				{
					Copy8To8(src, srcSize.Width, srcRect, dst, dstSize.Width, dstPos);
				}
			}
		}

		public static unsafe void Copy8To8(byte[] srcPixels, Size srcSize, Rectangle srcRect,
			byte* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			fixed (byte* src = srcPixels)
			{
				Copy8To8(src, srcSize.Width, srcRect, dstPtr, dstPitchInBytes, dstPos);
			}
		}


		/// <summary>
		/// Both offsets are bytes, for example srcRect (5,2) with a pitch of 100 gives 205; the ROI
		/// is srcRect's size, copied to dstPos.
		/// </summary>
		public static unsafe void Copy8To8(byte* srcPtr, int srcPitchInBytes, Rectangle srcRect,
			byte* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			int srcOffset = (srcRect.Y * srcPitchInBytes) + srcRect.X;
			int dstOffset = (dstPos.Y * dstPitchInBytes) + dstPos.X;
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			IppStatus ippStatus = ippiCopy_8u_C1R(srcPtr + srcOffset, srcPitchInBytes, dstPtr + dstOffset, dstPitchInBytes, ippRoiSize);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}

		public static unsafe void Copy16To16(ushort[] srcPixels, Size srcSize, Rectangle srcRect,
			ushort[] dstPixels, Size dstSize, Point dstPos)
		{
			fixed (ushort* src = srcPixels)
			{
				fixed (ushort* dst = dstPixels)
				{
					Copy16To16(src, srcSize.Width * 2, srcRect, dst, dstSize.Width * 2, dstPos);
				}
			}
		}

		public static unsafe void Copy16To16(ushort[] srcPixels, Size srcSize, Rectangle srcRect,
			ushort* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			fixed (ushort* src = srcPixels)
			{
				Copy16To16(src, srcSize.Width * 2, srcRect, dstPtr, dstPitchInBytes, dstPos);
			}
		}

		/// <summary>
		/// X is multiplied by 2 and the pointers are cast to byte* before adding, so the offsets
		/// count bytes. The signed 16-bit copy moves the bit patterns of the ushort data unchanged.
		/// </summary>
		public static unsafe void Copy16To16(ushort* srcPtr, int srcPitchInBytes, Rectangle srcRect,
			ushort* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			int srcOffset = (srcRect.Y * srcPitchInBytes) + (srcRect.X * 2);
			int dstOffset = (dstPos.Y * dstPitchInBytes) + (dstPos.X * 2);
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			IppStatus ippStatus = ippiCopy_16s_C1R((ushort*)(((byte*)srcPtr) + srcOffset), srcPitchInBytes, (ushort*)(((byte*)dstPtr) + dstOffset), dstPitchInBytes, ippRoiSize);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}

		public static unsafe void Copy32To32(uint[] srcPixels, Size srcSize, Rectangle srcRect,
			uint[] dstPixels, Size dstSize, Point dstPos)
		{
			fixed (uint* src = srcPixels)
			{
				fixed (uint* dst = dstPixels)
				{
					Copy32To32(src, srcSize.Width * 4, srcRect, dst, dstSize.Width * 4, dstPos);
				}
			}
		}

		public static unsafe void Copy32To32(uint[] srcPixels, Size srcSize, Rectangle srcRect,
			uint* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			fixed (uint* src = srcPixels)
			{
				Copy32To32(src, srcSize.Width * 4, srcRect, dstPtr, dstPitchInBytes, dstPos);
			}
		}

		/// <summary>
		/// Four-byte pixels are copied as four 8-bit channels, which moves every byte as is.
		/// Example: X 3 on row 1 with a pitch of 400 gives 400 + 12 = 412 bytes.
		/// </summary>
		public static unsafe void Copy32To32(uint* srcPtr, int srcPitchInBytes, Rectangle srcRect,
			uint* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			int srcOffset = (srcRect.Y * srcPitchInBytes) + (srcRect.X * 4);
			int dstOffset = (dstPos.Y * dstPitchInBytes) + (dstPos.X * 4);
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			IppStatus ippStatus = ippiCopy_8u_C4R(((byte*)srcPtr) + srcOffset, srcPitchInBytes, ((byte*)dstPtr) + dstOffset, dstPitchInBytes, ippRoiSize);
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}

		/// <summary>
		/// The AC4 copy writes three bytes per destination pixel and leaves the fourth as it was.
		/// ABGR2ARGB then swaps the first and third bytes of each destination pixel; it runs before
		/// the status check, so the swap happens even when the copy reported an error.
		/// </summary>
		public static unsafe void CopyRGBToXRGB(byte* srcPtr, Size srcSize, Rectangle srcRect,
			uint* dstPtr, int dstPitchInBytes, Point dstPos)
		{
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstPitchInBytes) + (dstPos.X * 4);
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			IppStatus ippStatus = ippiCopy_8u_C3AC4R((byte*)(srcPtr + srcOffset * 3), srcSize.Width * 3, (byte*)dstPtr + dstOffset, dstPitchInBytes, ippRoiSize);
			ABGR2ARGB(new IntPtr(dstPtr), dstPitchInBytes, new Rectangle(dstPos, srcRect.Size));
			if (ippStatus != IppStatus.ippStsNoErr)
			{
				JLog.Error = ippGetStatusString(ippStatus);
			}
		}

		/// <summary>
		/// Both images are three bytes per pixel and the ROI is dstSize, so the source must be at
		/// least as large as the destination.
		/// </summary>
		public static unsafe void YUVToRGB(Array srcPixels, Size srcSize, Array dstPixels, Size dstSize)
		{
			try
			{
				fixed (byte* src = (byte[])srcPixels)
				{
					fixed (byte* dst = (byte[])dstPixels)
					{
						IppStatus ippStatus = ippiYUVToRGB_8u_C3R(src, srcSize.Width * 3, dst, dstSize.Width * 3, new IppiSize(dstSize));
						if (ippStatus != IppStatus.ippStsNoErr)
						{
							JLog.Error = ippGetStatusString(ippStatus);
						}
					}
				}
			}
			catch (Exception e)
			{
				JLog.Error = e;
			}
		}

		/// <summary>
		/// Runs ARGB2BGRA over a zeroed 1024x1024 buffer and discards the result; it only exercises
		/// the call.
		/// </summary>
		public static void TestSwap()
		{
			Size rectSize = new Size(1024, 1024);
			uint[] pix = new uint[rectSize.Width * rectSize.Height];
			ARGB2BGRA(pix, rectSize, new Rectangle(System.Drawing.Point.Empty, rectSize));
		}

		/// <summary>
		/// Each row starts at base + row*scanInBytes, so padding beyond width*4 is never touched.
		/// The write pointer trails the read pointer by one pixel, so all four bytes are read
		/// before any is overwritten. The net effect swaps bytes 0 and 2: 10 20 30 40 becomes 30 20
		/// 10 40.
		/// </summary>
		private static unsafe void ABGR2ARGB(IntPtr pixels, int scanInBytes, Rectangle rect)
		{
			int offset = (rect.Y * scanInBytes) + (rect.X * 4);
			byte* basePtr = (byte*) pixels + offset;
			int length = rect.Width * 4;
			int rows = rect.Height;
			for (int row = 0; row < rows; ++row)
			{
				byte* pix = basePtr + row * scanInBytes;
				byte* endPix = pix + length;
				byte* ptr = pix;
				while (pix < endPix)
				{
					byte b = *(pix++);
					byte g = *(pix++);
					byte r = *(pix++);
					byte a = *(pix++);
					*(ptr++) = r;
					*(ptr++) = g;
					*(ptr++) = b;
					*(ptr++) = a;
				}
			}
		}

		#endregion ipp4.1

		#region simple static IPP use

		/// <summary>
		/// Indices and count are bytes; the long count selects the public long overload, which
		/// splits very large copies.
		/// </summary>
		public static unsafe void Copy(byte[] src, long srcIndex, byte[] dst, long dstIndex, long count)
		{
			fixed (byte* bSrc = src)
			{
				fixed (byte* bDst = dst)
				{
					Copy(new IntPtr(bSrc + srcIndex), new IntPtr(bDst + dstIndex), count);
				}
			}
		}

		/// <summary>
		/// Even byte counts are copied as 16-bit elements, for example 10 bytes as 5 shorts, and
		/// odd counts byte by byte, for example 9 bytes as 9.
		/// </summary>
		private static unsafe void Copy(IntPtr src, IntPtr dst, int nrBytes)
		{
			if (nrBytes % 2 == 0)
			{
				ippsCopy_16s((short*)src, (short*)dst, nrBytes / 2);
			}
			else
			{
				ippsCopy_8u((byte*)src, (byte*)dst, nrBytes);
			}
		}

		/// <summary>
		/// Counts below int.MaxValue go straight to the int overload, and exactly int.MaxValue
		/// takes the second branch. Larger counts are copied in chunks of int.MaxValue:
		/// 5,000,000,000 bytes copies 2147483647, 2147483647 and 705032706, after which the chunk
		/// becomes 0 and the loop ends. The odd full chunks go byte by byte and the even last chunk
		/// as shorts.
		/// </summary>
		public static unsafe void Copy(IntPtr src, IntPtr dst, long nrBytes)
		{
			//call the function one or more times depending upon the number of bytes to copy
			if (nrBytes < int.MaxValue)
			{
				Copy(src, dst, (int)nrBytes);
				return;
			}
			byte* s = (byte*)src;
			byte* d = (byte*)dst;
			if (nrBytes <= int.MaxValue)
			{
				Copy(new IntPtr(s), new IntPtr(d), (int)nrBytes);
			}
			else
			{
				int chunkSize = int.MaxValue;
				do
				{
					Copy(new IntPtr(s), new IntPtr(d), chunkSize);
					s += chunkSize;
					d += chunkSize;
					nrBytes -= chunkSize;
					chunkSize = (int) Math.Min(chunkSize, nrBytes);
				} while (chunkSize > 0);
			}
		}

		/// <summary>
		/// count is in elements and is converted to bytes (x2 for ushort, x4 for uint) before the
		/// pointer copy. Mismatched or other array types fall back to Array.Copy with the element
		/// count.
		/// </summary>
		public static unsafe void Copy(Array src, Array dst, long count)
		{
			if (dst is byte[] && src is byte[])
			{
				fixed (byte* bSrc = (byte[])src)
				{
					fixed (byte* bDst = (byte[])dst)
					{
						Copy(new IntPtr(bSrc), new IntPtr(bDst), count);
					}
				}
			}
			else if (dst is ushort[] && src is ushort[])
			{
				fixed (ushort* bSrc = (ushort[])src)
				{
					fixed (ushort* bDst = (ushort[])dst)
					{
						Copy(new IntPtr(bSrc), new IntPtr(bDst), count * 2);
					}
				}
			}
			else if (dst is uint[] && src is uint[])
			{
				fixed (uint* bSrc = (uint[])src)
				{
					fixed (uint* bDst = (uint[])dst)
					{
						Copy(new IntPtr(bSrc), new IntPtr(bDst), count * 4);
					}
				}
			}
			else
			{
				Array.Copy(src, dst, count);
			}
		}

		#endregion simple static IPP use
		#region Test
		/// <summary>
		/// Runs the ResizeCenter probe once for each of the three interpolation codes; any
		/// exception is logged.
		/// </summary>
		public static void Test()
		{
			try
			{
				Test(1);
				Test(2);
				Test(VersionNumber > 52 ? ippCubic2pB05C03 : (int)IppiHintAlg.ippCubic);
			}
			catch(Exception e)
			{
				JLog.Error = e;
			}
		}

		/// <summary>
		/// Maps the eight byte values 0..7 through parallel level and value tables with doubled
		/// values and hands the destination bytes to JLog.Temp for inspection.
		/// </summary>
		public static unsafe void TestLookup()
		{
			IppiSize roi = new IppiSize(8, 1);
			byte[] src = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 };
			byte[] dst = new byte[roi.Width];
			int[] level = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
			int[] val = new int[] { 0, 2, 4, 6, 8, 10, 12, 14 };
			fixed (byte* s = src)
			{
				fixed (byte* d = dst)
				{
					fixed (int* v = val)
					{
						fixed (int* l = level)
						{
							IppStatus ippSt = ippiLUT_8u_C1R(s, roi.Width, d, roi.Width, roi, v, l, level.Length);
						}
					}
				}
			}
			JLog.Temp = dst;
		}

		/// <summary>
		/// The level table brackets the range with Int32.MinValue and Int32.MaxValue and flat
		/// values of 0 and 14, so only the pair 0 to 0 and 7 to 14 shapes the linear ramp over the
		/// 0..7 source.
		/// </summary>
		public static unsafe void TestLookupLinear()
		{
			IppiSize roi = new IppiSize(8, 1);
			byte[] src = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 };
			byte[] dst = new byte[roi.Width];
			int[] level = new int[] { Int32.MinValue, 0, 7, Int32.MaxValue };
			int[] val = new int[] { 0, 0, 14, 14 };
			fixed (byte* s = src)
			{
				fixed (byte* d = dst)
				{
					fixed (int* v = val)
					{
						fixed (int* l = level)
						{
							IppStatus ippSt = ippiLUT_Linear_8u_C1R(s, roi.Width, d, roi.Width, roi, v, l, level.Length);
							if (ippSt != IppStatus.ippStsNoErr)
							{
								JLog.Error = ippGetStatusString(ippSt);
							}
						}
					}
				}
			}
			JLog.Temp = dst;
		}


		/// <summary>
		/// Enlarges a 3x3 image with a zero centre to 16x16 with a factor of 16/3 (about 5.33)
		/// around the source centre (1.5, 1.5), then logs both grids row by row. The variables
		/// named dstCenter hold the source centre.
		/// </summary>
		public static unsafe void Test(int iMode)
		{
			Size srcSize = new Size(3 ,3);
			byte[] srcData = new byte[] 
				{
					9, 9, 9, 9, 0, 9, 9, 9, 9
				};

			Size dstSize = new Size(16, 16);
			byte[] dstData = new byte[dstSize.Width * dstSize.Height];

			double srcToDstScaleX = (double)dstSize.Width / (double)srcSize.Width;
			double srcToDstScaleY = (double)dstSize.Height / (double)srcSize.Height;
			double dstCenterX = (double)srcSize.Width / 2.0;
			double dstCenterY = (double)srcSize.Height / 2.0;

			fixed (byte* src = srcData)
			{
				fixed (byte* dst = dstData)
				{
					IppStatus ippStatus = ippiResizeCenter_8u_C1R(src, new IppiSize(srcSize),srcSize.Width, new IppiRect(0,0,srcSize.Width,srcSize.Height), dst, dstSize.Width, new IppiSize(dstSize), srcToDstScaleX, srcToDstScaleY, dstCenterX, dstCenterY, iMode);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}
			StringBuilder s = new StringBuilder();
			s.Append("\nMode:" + iMode);
			s.Append("\nSOURCE:\n");
			for (int y = 0; y < srcSize.Height; y++)
			{
				for (int x = 0; x < srcSize.Width; x++)
				{
					s.Append(srcData[y * srcSize.Width + x]);
					s.Append(" ");
				}
				s.Append("\n");
			}

			s.Append("DESTINATION:\n");
			for (int y = 0; y < dstSize.Height; y++)
			{
				for (int x = 0; x < dstSize.Width; x++)
				{
					s.Append(dstData[y * dstSize.Width + x]);
					s.Append(" ");
				}
				s.Append("\n");
			}
			JLog.Info = s.ToString();

		}

		#endregion Test

	}
}
