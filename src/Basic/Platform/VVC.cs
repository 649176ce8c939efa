/*
 * Declares managed bindings for a native volume-rendering library. Each extern method forwards by
 * export name to the single DLL named in VvcDll and passes doubles, ints, VvcId handles, blittable
 * structs, arrays and raw pointers. Most bindings report their outcome as a ReturnStatus value
 * instead of throwing, so the caller must check that value. Objects exist only on the native side
 * and are reached through VvcId handles: Create* calls make them, Set* calls link them (cuts into
 * combinations, maps and volumes into visuals, visuals and lights into scenes), and Get* calls
 * read them back. Before any member is used, the static constructor installs the managed
 * allocation callbacks and only then calls Initialise. The delegates for those callbacks stay in
 * static fields for as long as the type is loaded.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
    /// <summary>
    /// Every member is static or a nested type, so the class holds no instance state. It works as a
    /// container for the bindings plus the one-time setup in its static constructor.
    /// </summary>
    public class VVC
    {
        /// <summary>
        /// This must be a compile-time constant because DllImport attribute arguments only accept
        /// constants. Every binding names this file, so the runtime loads it on the first native
        /// call and looks up each EntryPoint string in it. Renaming the DLL means changing only
        /// this value.
        /// </summary>
        private const string VvcDll = "Zentevik.EvvaVex.Private.Viewing.Volume.Vvc.dll";
        /// <summary>
        /// Native code receives only a function pointer built from this delegate, and the garbage
        /// collector does not track that pointer. A managed reference is needed to keep the
        /// delegate alive; without one it could be collected while the native library still calls
        /// through the pointer. The static readonly field provides that reference for the lifetime
        /// of the type.
        /// </summary>
        private static readonly NewAllocationSignature NewAllocation;
        /// <summary>
        /// Same lifetime role as NewAllocation. Its signature returns a one-byte out flag alongside
        /// the nint result, as declared in LockAllocationSignature.
        /// </summary>
        private static readonly LockAllocationSignature LockAllocation;
        /// <summary>
        /// Takes one nint handle and returns nothing, so native code gets no status back from this
        /// callback.
        /// </summary>
        private static readonly UnlockAllocationSignature UnlockAllocation;
        /// <summary>
        /// Like UnlockAllocation, it returns void, so a failure inside the managed callback has no
        /// result value to carry it back to native code.
        /// </summary>
        private static readonly FreeAllocationSignature FreeAllocation;
        /// <summary>
        /// Returns a uint, so any amount it reports cannot exceed uint.MaxValue, 4294967295.
        /// </summary>
        private static readonly AvailableAllocationSignature AvailableAllocation;

        /// <summary>
        /// The runtime runs this once, before the first access to any static member of VVC, so
        /// whichever binding a caller touches first triggers the whole setup. An exception escaping
        /// from here reaches callers wrapped in TypeInitializationException. Every later use of VVC
        /// in the same application domain then fails the same way without the constructor running
        /// again.
        /// </summary>
        static VVC()
        {
            // Each method-group conversion creates one delegate instance. These same stored
            // instances are later passed to MemorySetAllocator, which is why the static fields
            // keep exactly the delegates the native side calls.
            NewAllocation = VVCAllocation.New;
            LockAllocation = VVCAllocation.Lock;
            UnlockAllocation = VVCAllocation.Unlock;
            FreeAllocation = VVCAllocation.Free;
            AvailableAllocation = VVCAllocation.Available;

            // MemorySetAllocator is the first native call this type makes, so a DLL the runtime
            // cannot find shows up here as DllNotFoundException. Installing the allocator at this
            // point ensures the callbacks are in place before Initialise runs.
            try
            {
                MemorySetAllocator(NewAllocation, LockAllocation, UnlockAllocation, FreeAllocation, AvailableAllocation);
            }
            catch (DllNotFoundException)
            {
                // Writes a hint through the settable JLog.Error before rethrowing. The bare throw
                // keeps the original exception and stack trace, so callers still find a
                // DllNotFoundException as the inner exception of the TypeInitializationException.
                JLog.Error = "Unable to load VVC, did you install all the pre-requisites (a.k. DirectX)?";
                throw;
            }

            // Reached only when MemorySetAllocator returned without throwing. Calling an extern of
            // the same class from inside its own static constructor does not start that
            // constructor again.
            VVC.Initialise();
        }

        //---------------------------
        // Overall
        //---------------------------
        #region Overall

        [DllImport(VvcDll, EntryPoint = "VVC_Initialise")]
        [SuppressUnmanagedCodeSecurity]
        internal static extern ReturnStatus Initialise();

        /// <summary>
        /// Returns void, so this binding gives no way to learn whether native teardown succeeded.
        /// Initialise is called only from the static constructor, which runs once per application
        /// domain, so nothing in this class runs Initialise again after Cleanup.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Cleanup")]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void Cleanup();

        #endregion

        //---------------------------
        // Appearance
        //---------------------------

        #region Appearance
        [DllImport(VvcDll, EntryPoint = "VVC_CreateAppearanceRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateAppearanceRgb(out VvcId id, double ambient, double diffuse, double specular, double specularPower, double r, double g, double b, double opacity);

        /// <summary>
        /// Takes the same four Phong terms as CreateAppearanceRgb, but the colour is given in h, l,
        /// s order, not h, s, l. Read the new handle in id only after the returned status is OK.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateAppearanceHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateAppearanceHls(out VvcId id, double ambient, double diffuse, double specular, double specularPower, double h, double l, double s, double opacity);

        /// <summary>
        /// Takes a texture-map handle where the other two constructors take colour channels. That
        /// handle has to be produced first, for example by CreateTextureMap, before this call can
        /// receive it.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateAppearanceTextureMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateAppearanceTextureMap(out VvcId id, double ambient, double diffuse, double specular, double specularPower, VvcId textureMap, double opacity);

        /// <summary>
        /// Takes the same four lighting values, in the same order, as the first four parameters of
        /// every CreateAppearance* call. Colour, texture and opacity have their own setters.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetAppearancePhongLighting")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetAppearancePhongLighting(VvcId id, double ambient, double diffuse, double specular, double specularPower);

        /// <summary>
        /// Mirrors SetAppearancePhongLighting. The four values return through out parameters in the
        /// same order, and the return value carries only the status.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetAppearancePhongLighting")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetAppearancePhongLighting(VvcId id, out double ambient, out double diffuse, out double specular, out double specularPower);

        /// <summary>
        /// Each channel is passed by value as an 8-byte double. Nothing on the managed side clamps
        /// or checks the range; any rejection comes back only as a ReturnStatus.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetAppearanceColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetAppearanceColourRgb(VvcId id, double r, double g, double b);

        /// <summary>
        /// Reads back the three channels through out doubles in r, g, b order. The outputs are
        /// meaningful only when the status is OK.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetAppearanceColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetAppearanceColourRgb(VvcId id, out double r, out double g, out double b);

        /// <summary>
        /// HLS counterpart of SetAppearanceColourRgb, again in h, l, s order. The argument order
        /// matters because all three are doubles, so a swap compiles without complaint.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetAppearanceColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetAppearanceColourHls(VvcId id, double h, double l, double s);

        /// <summary>
        /// Returns h, l and s through out parameters in the same order SetAppearanceColourHls takes
        /// them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetAppearanceColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetAppearanceColourHls(VvcId id, out double h, out double l, out double s);

        /// <summary>
        /// Takes two handles: id for the appearance and textureMap for the map to attach. Both are
        /// VvcId, so swapping them compiles and fails only at run time.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetAppearanceTextureMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetAppearanceTextureMap(VvcId id, VvcId textureMap);

        /// <summary>
        /// The attached map's handle comes back through out textureMap. It can be passed to the
        /// texture-map bindings further down.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetAppearanceTextureMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetAppearanceTextureMap(VvcId id, out VvcId textureMap);

        /// <summary>
        /// Opacity is the same scalar that every CreateAppearance* call takes as its last argument.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetAppearanceOpacity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetAppearanceOpacity(VvcId id, double opacity);

        /// <summary>
        /// Returns the scalar opacity through out. The returned status says whether that value can
        /// be used.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetAppearanceOpacity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetAppearanceOpacity(VvcId id, out double opacity);
        #endregion

        //----------------------------
        // ColourMap
        //----------------------------
        #region ColourMap
        [StructLayout(LayoutKind.Sequential)]
        public struct ColourRgb
        {
            /// <summary>
            /// Sequential layout with three doubles gives a 24-byte struct: r at offset 0, g at 8
            /// and b at 16. The native side reads those offsets, so field order and types must not
            /// change.
            /// </summary>
            internal double r;
            internal double g;
            internal double b;
        }

        /// <summary>
        /// Same 24-byte shape as ColourRgb but in h, l, s order. The two structs are told apart
        /// only by which binding receives them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ColourHls
        {
            internal double h;
            internal double l;
            internal double s;
        }

        /// <summary>
        /// Puts a scalar value at offset 0, followed by a 24-byte ColourRgb, for 32 bytes per
        /// entry. An array of n entries goes to native code as one block of 32·n bytes, so 5
        /// entries are 160 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RgbMapping
        {
            internal double value;
            internal ColourRgb colour;
        }

        /// <summary>
        /// Same 32-byte entry as RgbMapping, with a ColourHls at offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HlsMapping
        {
            internal double value;
            internal ColourHls colour;
        }

        /// <summary>
        /// SizeParamIndex = 1 ties the array to n, the second parameter (id is index 0). [In] means
        /// the entries are sent to native code and not copied back.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateColourMapRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateColourMapRgb(out VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] RgbMapping[] mRgb);

        /// <summary>
        /// HLS version of CreateColourMapRgb, with the same n-and-array pair at the same positions.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateColourMapHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateColourMapHls(out VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] HlsMapping[] mHls);

        /// <summary>
        /// Reports the entry count. Use it to size the array passed to GetColourMapRgb or
        /// GetColourMapHls.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetColourMapSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetColourMapSize(VvcId id, out int n);

        /// <summary>
        /// Takes the same n-and-array pair as CreateColourMapRgb, but writes into the existing map
        /// named by id instead of returning a new handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetColourMapRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetColourMapRgb(VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] RgbMapping[] mRgb);

        /// <summary>
        /// The caller allocates mRgb with n elements. RgbMapping contains only doubles, so it is
        /// blittable and the marshaller can pin the array and let native code write into it
        /// directly; [Out] makes those writes visible after the call.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetColourMapRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetColourMapRgb(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] RgbMapping[] mRgb);

        /// <summary>
        /// HLS counterpart of SetColourMapRgb, with the array bound to n at index 1.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetColourMapHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetColourMapHls(VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] HlsMapping[] mHls);

        /// <summary>
        /// The caller allocates mHls of length n, typically sized from GetColourMapSize, and native
        /// code fills it as described for GetColourMapRgb.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetColourMapHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetColourMapHls(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] HlsMapping[] mHls);

        /// <summary>
        /// Takes a colour-map handle and one double and returns a single ColourRgb through an out
        /// struct with the same 24-byte layout as above.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetColourRgb(VvcId id, double value, out ColourRgb rgb);
        #endregion

        //-------------------
        // Cone
        //-------------------
        #region Cone
        [DllImport(VvcDll, EntryPoint = "VVC_CreateConePyramid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateConePyramid(out VvcId id, double ox, double oy, double oz, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz, double px, double py, double sl, double su, double vd);

        /// <summary>
        /// Same parameter list as CreateConePyramid with vd dropped, so a sphere cone gets no view
        /// distance at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateConeSphere")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateConeSphere(out VvcId id, double ox, double oy, double oz, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz, double px, double py, double sl, double su);

        /// <summary>
        /// The three origin coordinates match the first three values of both cone constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetConeOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetConeOrigin(VvcId id, double ox, double oy, double oz);

        /// <summary>
        /// Returns the three origin coordinates through out doubles in the order SetConeOrigin
        /// takes them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetConeOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetConeOrigin(VvcId id, out double ox, out double oy, out double oz);

        /// <summary>
        /// The nine doubles are grouped as three triples: axx/axy/axz, then ayx/ayy/ayz, then
        /// azx/azy/azz, the same order the cone constructors use. All nine are doubles, so a
        /// misordered triple compiles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetConeAxes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetConeAxes(VvcId id, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz);

        /// <summary>
        /// Returns the nine axis values in the same three triples that SetConeAxes takes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetConeAxes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetConeAxes(VvcId id, out double axx, out double axy, out double axz, out double ayx, out double ayy, out double ayz, out double azx, out double azy, out double azz);

        /// <summary>
        /// vd is the last argument of CreateConePyramid. CreateConeSphere has no such argument.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetConeViewDistance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetConeViewDistance(VvcId id, double vd);

        /// <summary>
        /// Returns the single vd value through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetConeViewDistance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetConeViewDistance(VvcId id, out double vd);

        /// <summary>
        /// px and py match the two values that follow the axes in both cone constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetConePerspective")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetConePerspective(VvcId id, double px, double py);

        /// <summary>
        /// Returns px then py through out doubles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetConePerspective")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetConePerspective(VvcId id, out double px, out double py);

        /// <summary>
        /// sl and su are the pair that follows px and py in both cone constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetConeSlab")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetConeSlab(VvcId id, double sl, double su);

        /// <summary>
        /// Returns the lower value sl before the upper value su.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetConeSlab")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetConeSlab(VvcId id, out double sl, out double su);
        #endregion

        //-------------------
        // Cut
        //-------------------
        #region Cut
        [DllImport(VvcDll, EntryPoint = "VVC_CreateCut")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateCut(out VvcId id, double ox, double oy, double oz, double nx, double ny, double nz, VvcId textureMap);

        /// <summary>
        /// Same three doubles as the origin part of CreateCut.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetCutOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetCutOrigin(VvcId id, double ox, double oy, double oz);

        /// <summary>
        /// Returns the three origin coordinates through out doubles in the order SetCutOrigin takes
        /// them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetCutOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetCutOrigin(VvcId id, out double ox, out double oy, out double oz);

        /// <summary>
        /// nx, ny and nz match the second triple of CreateCut.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetCutNormal")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetCutNormal(VvcId id, double nx, double ny, double nz);

        /// <summary>
        /// Returns nx, ny and nz through out doubles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetCutNormal")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetCutNormal(VvcId id, out double nx, out double ny, out double nz);

        /// <summary>
        /// Swaps the texture-map handle that CreateCut took as its last argument.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetCutTextureMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetCutTextureMap(VvcId id, VvcId textureMap);

        /// <summary>
        /// Returns the cut's texture-map handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetCutTextureMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetCutTextureMap(VvcId id, out VvcId textureMap);
        #endregion

        //--------------------
        // CutCombination
        //--------------------

        #region CutCombination
        [DllImport(VvcDll, EntryPoint = "VVC_CreateCutIntersection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateCutIntersection(out VvcId id);

        /// <summary>
        /// Like CreateCutIntersection, it takes only the out handle, so the combination starts with
        /// no members. Cuts are attached afterwards with AddCut.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateCutUnion")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateCutUnion(out VvcId id);

        /// <summary>
        /// id is the combination and cut is the member. The same pair passed to RemoveCut detaches
        /// it.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddCut")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddCut(VvcId id, VvcId cut);

        /// <summary>
        /// Needs the same combination and member handles that were given to AddCut.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RemoveCut")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RemoveCut(VvcId id, VvcId cut);
        #endregion

        //-----------------
        // Display
        //-----------------
        #region Display

        public enum ValueType
        {
            /// <summary>
            /// Members have implicit integer values, from Int8 = 0 to Frac16 = 7, and those
            /// integers are what the display and volume bindings send to native code. Reordering or
            /// inserting members changes their meaning there. Inside VVC this enum also hides
            /// System.ValueType, so an unqualified ValueType in this class refers to the enum.
            /// </summary>
            Int8,
            Int16,
            UnsignedInt8,
            UnsignedInt16,
            Grey,
            Colour,
            Float,
            Frac16
        }

        /// <summary>
        /// Takes no caller buffer, only the type, nx by ny size and the storedBits/highBit pair.
        /// That pair is the same one SetDisplayPixelSize writes later.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateDisplay")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateDisplay(out VvcId id, ValueType t, int nx, int ny, int storedBits, int highBit);

        /// <summary>
        /// Adds ra and a raw pointer p to the CreateDisplay parameters. The marshaller passes an
        /// IntPtr through unchanged without pinning or copying, so the memory behind p must stay
        /// valid and unmoved for as long as native code may use it.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateDisplayShared")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateDisplayShared(out VvcId id, ValueType t, int ra, int nx, int ny, IntPtr p, int storedBits, int highBit);

        /// <summary>
        /// Same signature as CreateDisplayShared, so an argument list written for one compiles for
        /// the other; only the export called differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateDisplayDirect3D")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateDisplayDirect3D(out VvcId id, ValueType t, int ra, int nx, int ny, IntPtr p, int storedBits, int highBit);

        /// <summary>
        /// Each transfer restates type, ra, size and buffer explicitly. GetDisplayValueType,
        /// GetDisplayRowAllocation and GetDisplaySize report the display's own values, which can be
        /// used to build matching arguments.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetDisplayData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetDisplayData(VvcId id, ValueType t, int ra, int nx, int ny, IntPtr p);

        /// <summary>
        /// Same argument list as SetDisplayData. The buffer at p has to be large enough for what
        /// these arguments describe, because the marshaller passes only the pointer and no length.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayData(VvcId id, ValueType t, int ra, int nx, int ny, IntPtr p);

        /// <summary>
        /// Returns the display's type as the integer form of the ValueType enum.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayValueType")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayValueType(VvcId id, out ValueType t);

        /// <summary>
        /// Returns the ra value to reuse with SetDisplayData and GetDisplayData.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayRowAllocation")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayRowAllocation(VvcId id, out int ra);

        /// <summary>
        /// Returns nx then ny, the same order used at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplaySize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplaySize(VvcId id, out int nx, out int ny);

        /// <summary>
        /// Takes the same storedBits/highBit pair that all three display constructors take as their
        /// last two arguments.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetDisplayPixelSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetDisplayPixelSize(VvcId id, int storedBits, int highBit);

        /// <summary>
        /// Returns storedBits before highBit.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayPixelSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayPixelSize(VvcId id, out int storedBits, out int highBit);

        /// <summary>
        /// Takes a single scalar background value. The RGB and HLS setters below take three
        /// channels instead.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetDisplayBackground")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetDisplayBackground(VvcId id, double b);

        /// <summary>
        /// Returns the scalar background through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayBackground")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayBackground(VvcId id, out double b);

        /// <summary>
        /// Three-channel background in r, g, b order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetDisplayBackgroundColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetDisplayBackgroundColourRgb(VvcId id, double r, double g, double b);

        /// <summary>
        /// Returns the background channels through out doubles in r, g, b order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayBackgroundColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayBackgroundColourRgb(VvcId id, out double r, out double g, out double b);

        /// <summary>
        /// Background colour in h, l, s order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetDisplayBackgroundColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetDisplayBackgroundColourHls(VvcId id, double h, double l, double s);

        /// <summary>
        /// Returns the background as h, l and s through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetDisplayBackgroundColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetDisplayBackgroundColourHls(VvcId id, out double h, out double l, out double s);

        /// <summary>
        /// Takes one scalar f. The two fill calls below take three colour channels instead.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_DisplayFill")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus DisplayFill(VvcId id, double f);

        /// <summary>
        /// Three-channel fill in r, g, b order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_DisplayFillColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus DisplayFillColourRgb(VvcId id, double r, double g, double b);

        /// <summary>
        /// Three-channel fill in h, l, s order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_DisplayFillColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus DisplayFillColourHls(VvcId id, double h, double l, double s);

        /// <summary>
        /// Takes two display handles in source, target order, the same order Assign uses. Both are
        /// VvcId, so a swap compiles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_DisplayReplicate")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus DisplayReplicate(VvcId source, VvcId target);
        #endregion

        //--------------------
        // Driver
        //--------------------
        #region Driver

        [DllImport(VvcDll, EntryPoint = "VVC_AddDriver")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void AddDriver([In, MarshalAs(UnmanagedType.LPStr)] string name);

        /// <summary>
        /// name is sent as an ANSI char pointer (LPStr). The marshaller builds a temporary
        /// null-terminated copy just for the call, so native code must not keep that pointer
        /// afterwards. The void return gives no status.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RemoveDriver")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void RemoveDriver([In, MarshalAs(UnmanagedType.LPStr)] string name);

        /// <summary>
        /// With no CharSet on the DllImport, the StringBuilder is marshalled as an ANSI buffer that
        /// native code writes into. Give it a Capacity of at least maxlength, for example new
        /// StringBuilder(256) with maxlength 256, so a write of that length stays inside the
        /// buffer. options is a temporary ANSI copy, as in AddDriver.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetNameOfDefaultDriver")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetNameOfDefaultDriver(VvcId scene, [In, MarshalAs(UnmanagedType.LPStr)] string options, StringBuilder name, int maxlength);

        #endregion

        //--------------------
        // Filter
        //--------------------

        #region Filter

        [DllImport(VvcDll, EntryPoint = "VVC_CreateDefaultFilter")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateDefaultFilter(out VvcId id);

        /// <summary>
        /// Takes three separate one-dimensional arrays, one per axis: SizeParamIndex 1, 2 and 3 tie
        /// fx to nx, fy to ny and fz to nz. A 5 by 3 by 3 filter therefore passes 5 + 3 + 3 = 11
        /// doubles, not 45. The extents ex, ey and ez follow.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateFilter")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateFilter(out VvcId id, int nx, int ny, int nz, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] double[] fx, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] fy, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] double[] fz, double ex, double ey, double ez);

        /// <summary>
        /// Same array binding as CreateFilter (indexes 1, 2, 3) without the extents, applied to an
        /// existing filter.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetFilterFunction")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetFilterFunction(VvcId id, int nx, int ny, int nz, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] double[] fx, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] fy, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] double[] fz);

        /// <summary>
        /// The caller allocates all three arrays with the lengths nx, ny and nz, which
        /// GetFilterSize can supply. double[] is blittable, so native code writes straight into the
        /// arrays.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFilterFunction")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFilterFunction(VvcId id, int nx, int ny, int nz, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] double[] fx, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] fy, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] double[] fz);

        /// <summary>
        /// Returns the three array lengths in x, y, z order. They size the arrays passed to
        /// GetFilterFunction.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFilterSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFilterSize(VvcId id, out int nx, out int ny, out int nz);

        /// <summary>
        /// ex, ey and ez are the three trailing values of CreateFilter.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetFilterExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetFilterExtent(VvcId id, double ex, double ey, double ez);

        /// <summary>
        /// Returns the filter extents through out doubles in the order SetFilterExtent takes them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFilterExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFilterExtent(VvcId id, out double ex, out double ey, out double ez);

        #endregion

        //--------------------
        // FrameSlice
        //--------------------

        #region FrameSlice

        [DllImport(VvcDll, EntryPoint = "VVC_CreateFrameSlice")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateFrameSlice(out VvcId id, double ox, double oy, double oz, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz, double ex, double ey);

        /// <summary>
        /// CreateFrameSlice's parameter list with sl and su added at the end. SetFrameSlabBounds
        /// writes that same pair later.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateFrameSlab")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateFrameSlab(out VvcId id, double ox, double oy, double oz, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz, double ex, double ey, double sl, double su);

        /// <summary>
        /// Same parameters as CreateFrameSlice, so the two calls differ only in which native export
        /// runs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateFrameProjection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateFrameProjection(out VvcId id, double ox, double oy, double oz, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz, double ex, double ey);

        /// <summary>
        /// Origin setter shared by all three frame kinds.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetFrameOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetFrameOrigin(VvcId id, double ox, double oy, double oz);

        /// <summary>
        /// Returns the origin through out doubles in x, y, z order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFrameOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFrameOrigin(VvcId id, out double ox, out double oy, out double oz);

        /// <summary>
        /// Nine axis values in the same three-triple order as the frame constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetFrameAxes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetFrameAxes(VvcId id, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz);

        /// <summary>
        /// Returns the axes in the triples SetFrameAxes takes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFrameAxes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFrameAxes(VvcId id, out double axx, out double axy, out double axz, out double ayx, out double ayy, out double ayz, out double azx, out double azy, out double azz);

        /// <summary>
        /// Takes two extents, ex and ey. Frames take no ez.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetFrameExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetFrameExtent(VvcId id, double ex, double ey);

        /// <summary>
        /// Returns ex then ey.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFrameExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFrameExtent(VvcId id, out double ex, out double ey);

        /// <summary>
        /// sl and su are the pair that only CreateFrameSlab takes at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetFrameSlabBounds")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetFrameSlabBounds(VvcId id, double sl, double su);

        /// <summary>
        /// Returns the lower bound before the upper bound.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetFrameSlabBounds")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetFrameSlabBounds(VvcId id, out double sl, out double su);

        #endregion

        //--------------------
        // Gradient
        //--------------------

        #region Gradient

        [DllImport(VvcDll, EntryPoint = "VVC_CreateDefaultGradient")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateDefaultGradient(out VvcId id, VvcId filter);

        /// <summary>
        /// The filter handle sits at index 1, so the counts are at indexes 2, 3 and 4, and the
        /// SizeParamIndex values are shifted by one compared with CreateFilter. SetGradientFunction
        /// below has no filter argument and uses 1, 2 and 3 again. Adding or removing a parameter
        /// before nx means updating all three indexes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateGradient")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateGradient(out VvcId id, VvcId filter, int nx, int ny, int nz, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] gx, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] double[] gy, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] double[] gz, double ex, double ey, double ez);

        /// <summary>
        /// Replaces the filter handle given at creation; the filter must be an existing handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetGradientFilter")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetGradientFilter(VvcId id, VvcId filter);

        /// <summary>
        /// Returns the gradient's filter handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGradientFilter")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGradientFilter(VvcId id, out VvcId filter);

        /// <summary>
        /// Same per-axis array binding as SetFilterFunction: gx to nx, gy to ny, gz to nz.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetGradientFunction")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetGradientFunction(VvcId id, int nx, int ny, int nz, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] double[] gx, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] gy, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] double[] gz);

        /// <summary>
        /// The caller allocates the arrays using the lengths GetGradientSize reports, and native
        /// code writes into them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGradientFunction")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGradientFunction(VvcId id, int nx, int ny, int nz, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] double[] gx, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] gy, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] double[] gz);

        /// <summary>
        /// Returns nx, ny and nz for sizing the arrays of GetGradientFunction.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGradientSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGradientSize(VvcId id, out int nx, out int ny, out int nz);

        /// <summary>
        /// Matches the trailing ex, ey, ez of CreateGradient.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetGradientExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetGradientExtent(VvcId id, double ex, double ey, double ez);

        /// <summary>
        /// Returns the gradient extents through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGradientExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGradientExtent(VvcId id, out double ex, out double ey, out double ez);

        #endregion

        //--------------------
        // Grid
        //--------------------

        #region Grid

        [DllImport(VvcDll, EntryPoint = "VVC_CreateGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateGrid(out VvcId id, double ox, double oy, double oz, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz, double ex, double ey, double ez);

        /// <summary>
        /// Three doubles, matching the origin arguments of CreateGrid.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetGridOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetGridOrigin(VvcId id, double ox, double oy, double oz);

        /// <summary>
        /// Returns the grid origin in x, y, z order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGridOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGridOrigin(VvcId id, out double ox, out double oy, out double oz);

        /// <summary>
        /// Nine axis values in the same three-triple order as CreateGrid.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetGridAxes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetGridAxes(VvcId id, double axx, double axy, double axz, double ayx, double ayy, double ayz, double azx, double azy, double azz);

        /// <summary>
        /// Returns the nine axis values in the triples SetGridAxes takes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGridAxes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGridAxes(VvcId id, out double axx, out double axy, out double axz, out double ayx, out double ayy, out double ayz, out double azx, out double azy, out double azz);

        /// <summary>
        /// Three extents. Frames take only two.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetGridExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetGridExtent(VvcId id, double ex, double ey, double ez);

        /// <summary>
        /// Returns ex, ey and ez through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetGridExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetGridExtent(VvcId id, out double ex, out double ey, out double ez);

        #endregion

        //-----------------------
        // LightSource
        //-----------------------

        #region LightSource

        [DllImport(VvcDll, EntryPoint = "VVC_CreateLightSourceParallelRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateLightSourceParallelRgb(out VvcId id, double dx, double dy, double dz, double i, double r, double g, double b);
        
        /// <summary>
        /// Same layout as CreateLightSourceParallelRgb, with the last three values in h, l, s
        /// order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateLightSourceParallelHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateLightSourceParallelHls(out VvcId id, double dx, double dy, double dz, double i, double h, double l, double s);

        /// <summary>
        /// Places the light by an origin (ox, oy, oz) where the parallel constructors take a
        /// direction (dx, dy, dz). Intensity i and the colour follow in the same slots.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateLightSourceDivergingRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateLightSourceDivergingRgb(out VvcId id, double ox, double oy, double oz, double i, double r, double g, double b);

        /// <summary>
        /// HLS form of CreateLightSourceDivergingRgb.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateLightSourceDivergingHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateLightSourceDivergingHls(out VvcId id, double ox, double oy, double oz, double i, double h, double l, double s);

        /// <summary>
        /// Matches the direction triple of the parallel constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetLightSourceDirection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetLightSourceDirection(VvcId id, double dx, double dy, double dz);

        /// <summary>
        /// Returns dx, dy and dz through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetLightSourceDirection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetLightSourceDirection(VvcId id, out double dx, out double dy, out double dz);

        /// <summary>
        /// Matches the origin triple of the diverging constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetLightSourceOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetLightSourceOrigin(VvcId id, double ox, double oy, double oz);

        /// <summary>
        /// Returns the origin through out doubles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetLightSourceOrigin")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetLightSourceOrigin(VvcId id, out double ox, out double oy, out double oz);

        /// <summary>
        /// i is the fourth argument of every light-source constructor.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetLightSourceIntensity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetLightSourceIntensity(VvcId id, double i);

        /// <summary>
        /// Returns the intensity through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetLightSourceIntensity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetLightSourceIntensity(VvcId id, out double i);

        /// <summary>
        /// Same r, g, b triple that ends CreateLightSourceParallelRgb and
        /// CreateLightSourceDivergingRgb.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetLightSourceColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetLightSourceColourRgb(VvcId id, double r, double g, double b);

        /// <summary>
        /// Returns the light colour in r, g, b order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetLightSourceColourRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetLightSourceColourRgb(VvcId id, out double r, out double g, out double b);

        /// <summary>
        /// Light colour in h, l, s order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetLightSourceColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetLightSourceColourHls(VvcId id, double h, double l, double s);

        /// <summary>
        /// Returns h, l and s through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetLightSourceColourHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetLightSourceColourHls(VvcId id, out double h, out double l, out double s);

        #endregion

        //------------------
        // Map
        //------------------
        #region Map

        [StructLayout(LayoutKind.Sequential)]
        public struct Mapping
        {
            /// <summary>
            /// value at offset 0 and result at offset 8, 16 bytes per entry, so three entries go to
            /// native code as one 48-byte block.
            /// </summary>
            internal double value;
            internal double result;
        }

        /// <summary>
        /// SizeParamIndex = 1 ties the array m to n. The entries are copied in and not back.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateMap(out VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Mapping[] m);

        /// <summary>
        /// Returns the entry count, to size the array for GetMap.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMapSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMapSize(VvcId id, out int n);

        /// <summary>
        /// Takes the same n-and-array pair as CreateMap, applied to an existing map.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetMap(VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Mapping[] m);

        /// <summary>
        /// The caller allocates m with n Mapping entries, which are blittable, and native code
        /// fills them in place.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMap(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Mapping[] m);

        #endregion

        //--------------------
        // Mask
        //--------------------

        #region Mask

        [DllImport(VvcDll, EntryPoint = "VVC_CreateMask")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateMask(out VvcId id, VvcId volume, int ra, int pa, int nx, int ny, int nz, IntPtr m, int ox, int oy, int oz);

        /// <summary>
        /// Same arguments as CreateMask; the two calls differ only in which native export runs.
        /// Because m is a raw IntPtr, nothing is pinned or kept alive by the marshaller.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateMaskShared")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateMaskShared(out VvcId id, VvcId volume, int ra, int pa, int nx, int ny, int nz, IntPtr m, int ox, int oy, int oz);

        /// <summary>
        /// Relinks the mask to another volume handle. The volume was the second argument at
        /// creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetMaskVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetMaskVolume(VvcId id, VvcId volume);

        /// <summary>
        /// Returns the mask's volume handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskVolume(VvcId id, out VvcId volume);

        /// <summary>
        /// ra and pa travel with each transfer alongside nx, ny and nz. GetMaskRowAllocation and
        /// GetMaskPlaneAllocation report the mask's own pair for building matching arguments.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetMaskData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetMaskData(VvcId id, int ra, int pa, int nx, int ny, int nz, IntPtr m);

        /// <summary>
        /// Same argument list as SetMaskData. The buffer at m must be big enough for what those
        /// arguments describe, because only the pointer is passed.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskData(VvcId id, int ra, int pa, int nx, int ny, int nz, IntPtr m);

        /// <summary>
        /// Returns the mask's ra value.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskRowAllocation")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskRowAllocation(VvcId id, out int ra);

        /// <summary>
        /// Returns the mask's pa value.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskPlaneAllocation")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskPlaneAllocation(VvcId id, out int pa);

        /// <summary>
        /// Returns the three mask dimensions in x, y, z order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskSize(VvcId id, out int nx, out int ny, out int nz);

        /// <summary>
        /// Integer offsets, matching the last three arguments of CreateMask.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetMaskOffset")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetMaskOffset(VvcId id, int ox, int oy, int oz);

        /// <summary>
        /// Returns ox, oy and oz through out ints.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskOffset")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskOffset(VvcId id, out int ox, out int oy, out int oz);

        /// <summary>
        /// Takes the mask and a sub-volume handle and returns a third handle through avgMaskId.
        /// Both inputs are passed by value.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskAveraged")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskAveraged(VvcId id, VvcId subVolumeId, out VvcId avgMaskId);

        /// <summary>
        /// The six outs are ordered as a min/max pair per axis (minX, maxX, minY, maxY, minZ,
        /// maxZ), not all minimums first. All are ints, so getting the order wrong swaps the bounds
        /// without any compile error.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetMaskBoundingBrick")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetMaskBoundingBrick(VvcId id, out int minX, out int maxX, out int minY, out int maxY, out int minZ, out int maxZ);

        #endregion

        //----------------
        // Model
        //----------------

        #region Model

        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            /// <summary>
            /// Three doubles in x, y, z order make a 24-byte struct. The ribbon, tube, Pick and
            /// BezierLength bindings rely on that layout.
            /// </summary>
            private double x;
            private double y;
            private double z;

            /// <summary>
            /// The only public way to set coordinates, since the property setters are internal.
            /// </summary>
            public Point(double x, double y, double z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            /// <summary>
            /// Public get with internal set: code outside this assembly can read the coordinate but
            /// not change it after construction. The marshaller writes the private fields directly,
            /// for example for Pick and GetTubeCentreLine, without going through these setters.
            /// </summary>
            public double X
            {
                get { return x; }
                internal set { x = value; }
            }

            public double Y
            {
                get { return y; }
                internal set { y = value; }
            }

            public double Z
            {
                get { return z; }
                internal set { z = value; }
            }
        }

        /// <summary>
        /// Same 24-byte layout as Point, but with internal fields and no constructor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Vector
        {
            internal double x;
            internal double y;
            internal double z;
        }

        /// <summary>
        /// A single Point, 24 bytes. It is the smallest of the six vertex layouts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VertexFlat
        {
            Point vertex;
        }

        /// <summary>
        /// Point then Vector: 48 bytes, with the normal at offset 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VertexSmooth
        {
            Point vertex;
            Vector normal;
        }

        /// <summary>
        /// Point then ColourRgb: 48 bytes, with the colour at offset 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VertexFlatRgb
        {
            Point vertex;
            ColourRgb colour;
        }

        /// <summary>
        /// Same 48-byte layout as VertexFlatRgb, with a ColourHls instead.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VertexFlatHls
        {
            Point vertex;
            ColourHls colour;
        }

        /// <summary>
        /// Point, Vector, ColourRgb: 72 bytes, with the normal at offset 24 and the colour at
        /// offset 48. An array of 10 of these fills 720 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VertexSmoothRgb
        {
            Point vertex;
            Vector normal;
            ColourRgb colour;
        }

        /// <summary>
        /// Same 72-byte layout as VertexSmoothRgb, with a ColourHls at offset 48.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VertexSmoothHls
        {
            Point vertex;
            Vector normal;
            ColourHls colour;
        }

        /// <summary>
        /// Solid is 0 and Wireframe is 1. These integers are what SetModelDrawStyle sends and
        /// GetModelDrawStyle reads.
        /// </summary>
        public enum ModelDrawStyle
        {
            Solid,
            Wireframe
        }

        /// <summary>
        /// The only model constructor without a shared flag.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModel(out VvcId id, VvcId grid, VvcId appearance);

        /// <summary>
        /// shared is marshalled as a single byte (U1) instead of the default four-byte BOOL. The
        /// five CreateModel* calls below do the same.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModelFlat")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModelFlat(out VvcId id, VvcId grid, VvcId appearance, [MarshalAs(UnmanagedType.U1)] bool shared);

        /// <summary>
        /// Same parameters as CreateModelFlat; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModelFlatRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModelFlatRgb(out VvcId id, VvcId grid, VvcId appearance, [MarshalAs(UnmanagedType.U1)] bool shared);

        /// <summary>
        /// Same parameters as CreateModelFlat; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModelFlatHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModelFlatHls(out VvcId id, VvcId grid, VvcId appearance, [MarshalAs(UnmanagedType.U1)] bool shared);

        /// <summary>
        /// Same parameters as CreateModelFlat; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModelSmooth")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModelSmooth(out VvcId id, VvcId grid, VvcId appearance, [MarshalAs(UnmanagedType.U1)] bool shared);

        /// <summary>
        /// Same parameters as CreateModelFlat; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModelSmoothRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModelSmoothRgb(out VvcId id, VvcId grid, VvcId appearance, [MarshalAs(UnmanagedType.U1)] bool shared);

        /// <summary>
        /// Same parameters as CreateModelFlat; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateModelSmoothHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateModelSmoothHls(out VvcId id, VvcId grid, VvcId appearance, [MarshalAs(UnmanagedType.U1)] bool shared);

        /// <summary>
        /// Replaces the grid handle the model received at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetModelGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetModelGrid(VvcId id, VvcId grid);

        /// <summary>
        /// Returns the model's grid handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetModelGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetModelGrid(VvcId id, out VvcId grid);

        /// <summary>
        /// Replaces the appearance handle the model received at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetModelAppearance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetModelAppearance(VvcId id, VvcId appearance);

        /// <summary>
        /// Returns the model's appearance handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetModelAppearance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetModelAppearance(VvcId id, out VvcId appearance);

        /// <summary>
        /// Sends the integer value of ModelDrawStyle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetModelDrawStyle")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetModelDrawStyle(VvcId id, ModelDrawStyle drawStyle);

        /// <summary>
        /// Returns the draw style as ModelDrawStyle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetModelDrawStyle")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetModelDrawStyle(VvcId id, out ModelDrawStyle drawStyle);

        /// <summary>
        /// Both buffers are passed as raw pointers with their own size arguments. Nothing in the
        /// signature ties them to a particular vertex struct, so they must match what the model was
        /// created for. Managed arrays have to be pinned, or the data placed in unmanaged memory,
        /// for the duration of the call, because an IntPtr does not pin anything.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddModelWire")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddModelWire(VvcId id, int verticesSize, IntPtr vertices, int indicesSize, IntPtr indices);

        /// <summary>
        /// Same four-part buffer arguments as AddModelWire, with the same pinning rule.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddModelFan")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddModelFan(VvcId id, int verticesSize, IntPtr vertices, int indicesSize, IntPtr indices);

        /// <summary>
        /// Same four-part buffer arguments as AddModelWire, with the same pinning rule.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddModelStrip")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddModelStrip(VvcId id, int verticesSize, IntPtr vertices, int indicesSize, IntPtr indices);

        /// <summary>
        /// Same four-part buffer arguments as AddModelWire, with the same pinning rule.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddModelTriangles")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddModelTriangles(VvcId id, int verticesSize, IntPtr vertices, int indicesSize, IntPtr indices);

        /// <summary>
        /// Takes two handles, id receiving and model added. RemoveModel needs the same pair.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddModel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddModel(VvcId id, VvcId model);

        /// <summary>
        /// Takes the same id and model pair that was given to AddModel.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RemoveModel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RemoveModel(VvcId id, VvcId model);

        #endregion

        //---------------------
        // Ribbon
        //---------------------

        #region Ribbon

        [DllImport(VvcDll, EntryPoint = "VVC_CreateRibbonSlice")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateRibbonSlice(out VvcId id, double ldx, double ldy, double ldz, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] Point[] c, double ex, double eyl, double eyu, double sl);

        /// <summary>
        /// SizeParamIndex 4 points at n, which comes after id and the three ldx/ldy/ldz doubles.
        /// The slab form adds su after sl. Inserting a parameter before n would require updating
        /// that index.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateRibbonSlab")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateRibbonSlab(out VvcId id, double ldx, double ldy, double ldz, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] Point[] c, double ex, double eyl, double eyu, double sl, double su);

        /// <summary>
        /// Matches the ldx, ldy, ldz triple that opens both ribbon constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetRibbonLinearDirection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetRibbonLinearDirection(VvcId id, double ldx, double ldy, double ldz);

        /// <summary>
        /// Returns ldx, ldy and ldz through out doubles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetRibbonLinearDirection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetRibbonLinearDirection(VvcId id, out double ldx, out double ldy, out double ldz);

        /// <summary>
        /// Takes a Point array tied to n at index 1, copied in only.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetRibbonCentreLine")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetRibbonCentreLine(VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Point[] c);

        /// <summary>
        /// The caller allocates n Points, sized with GetRibbonCentreLineSize, and the blittable
        /// array is filled in place.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetRibbonCentreLine")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetRibbonCentreLine(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Point[] c);

        /// <summary>
        /// Returns the point count to use as n in GetRibbonCentreLine.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetRibbonCentreLineSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetRibbonCentreLineSize(VvcId id, out int n);

        /// <summary>
        /// Three values: ex, then the lower and upper y extents eyl and eyu.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetRibbonExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetRibbonExtent(VvcId id, double ex, double eyl, double eyu);

        /// <summary>
        /// Returns ex, eyl and eyu in the order SetRibbonExtent takes them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetRibbonExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetRibbonExtent(VvcId id, out double ex, out double eyl, out double eyu);

        /// <summary>
        /// sl and su, of which CreateRibbonSlice takes only sl.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetRibbonSlabBounds")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetRibbonSlabBounds(VvcId id, double sl, double su);

        /// <summary>
        /// Returns the lower value sl before the upper value su.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetRibbonSlabBounds")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetRibbonSlabBounds(VvcId id, out double sl, out double su);

        #endregion

        //---------------
        // Scene
        //---------------

        #region Scene

        [DllImport(VvcDll, EntryPoint = "VVC_CreateScene")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateScene(out VvcId id, VvcId geometry, VvcId display, VvcId opacity, VvcId distance);

        /// <summary>
        /// Replaces the geometry handle given to CreateScene.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneGeometry")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneGeometry(VvcId id, VvcId geometry);

        /// <summary>
        /// Returns the scene's geometry handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneGeometry")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneGeometry(VvcId id, out VvcId geometry);

        /// <summary>
        /// Replaces the whole visual list with one array tied to visualsSize at index 1.
        /// AddSceneVisual and InsertSceneVisual change one entry at a time.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneVisuals")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneVisuals(VvcId id, int visualsSize, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] visuals);

        /// <summary>
        /// Takes the scene and one visual handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddSceneVisual")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddSceneVisual(VvcId id, VvcId visual);

        /// <summary>
        /// Takes a third handle, nextVisual, in addition to the pair AddSceneVisual takes. All
        /// three are VvcId, so their order is not checked when compiling.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_InsertSceneVisual")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus InsertSceneVisual(VvcId id, VvcId visual, VvcId nextVisual);

        /// <summary>
        /// Same scene-and-visual pair as AddSceneVisual.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RemoveSceneVisual")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RemoveSceneVisual(VvcId id, VvcId visual);

        /// <summary>
        /// The caller allocates the array with visualsSize entries, as reported by
        /// GetSceneVisualsSize, and [Out] returns the handles written into it.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneVisuals")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneVisuals(VvcId id, int visualsSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] visuals);

        /// <summary>
        /// Returns the count used to size the array for GetSceneVisuals.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneVisualsSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneVisualsSize(VvcId id, out int visualsSize);

        /// <summary>
        /// The ambient light is a single handle, separate from the list managed by the *SceneLight*
        /// calls.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneAmbientLight")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneAmbientLight(VvcId id, VvcId ambientLight);

        /// <summary>
        /// Returns the ambient-light handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneAmbientLight")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneAmbientLight(VvcId id, out VvcId ambientLight);

        /// <summary>
        /// Same array pattern as SetSceneVisuals, with lightsSize at index 1.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneLights")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneLights(VvcId id, int lightsSize, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] lights);

        /// <summary>
        /// Takes the scene and one light handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddSceneLight")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddSceneLight(VvcId id, VvcId light);

        /// <summary>
        /// Same scene-and-light pair as AddSceneLight.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RemoveSceneLight")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RemoveSceneLight(VvcId id, VvcId light);

        /// <summary>
        /// The caller sizes the array from GetSceneLightsSize.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneLights")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneLights(VvcId id, int lightsSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] lights);

        /// <summary>
        /// Returns the number of lights to size the array for GetSceneLights.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneLightsSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneLightsSize(VvcId id, out int lightsSize);

        /// <summary>
        /// The linear form takes a begin and an end. The exponential form below keeps the begin
        /// value but takes depthCueLambda as its second argument.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneDepthCueing")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneDepthCueing(VvcId id, double depthCueBegin, double depthCueEnd);

        /// <summary>
        /// Returns depthCueBegin and depthCueEnd through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneDepthCueing")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneDepthCueing(VvcId id, out double depthCueBegin, out double depthCueEnd);

        /// <summary>
        /// Same first argument as SetSceneDepthCueing, with depthCueLambda as the second.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneDepthCueingExponential")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneDepthCueingExponential(VvcId id, double depthCueBegin, double depthCueLambda);

        /// <summary>
        /// Returns depthCueBegin and depthCueLambda through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneDepthCueingExponential")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneDepthCueingExponential(VvcId id, out double depthCueBegin, out double depthCueLambda);

        /// <summary>
        /// Replaces the display handle given to CreateScene.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneDisplay")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneDisplay(VvcId id, VvcId display);

        /// <summary>
        /// Returns the scene's display handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneDisplay")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneDisplay(VvcId id, out VvcId display);

        /// <summary>
        /// Replaces the opacity handle, the fourth argument of CreateScene.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneOpacity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneOpacity(VvcId id, VvcId opacity);

        /// <summary>
        /// Returns the scene's opacity handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneOpacity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneOpacity(VvcId id, out VvcId opacity);

        /// <summary>
        /// Replaces the distance handle, the last argument of CreateScene.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetSceneDistance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetSceneDistance(VvcId id, VvcId distance);

        /// <summary>
        /// Returns the scene's distance handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetSceneDistance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetSceneDistance(VvcId id, out VvcId distance);
        #endregion

        //--------------------
        // TextureMap
        //--------------------

        #region TextureMap


        [DllImport(VvcDll, EntryPoint = "VVC_CreateTextureMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateTextureMap(out VvcId id, double sl, double su);

        /// <summary>
        /// Uses the same whole-array pattern as SetSceneVisuals, with visualsSize at index 1.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetTextureMapVisuals")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetTextureMapVisuals(VvcId id, int visualsSize, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] visuals);

        /// <summary>
        /// Takes the texture map and one visual handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddTextureMapVisual")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddTextureMapVisual(VvcId id, VvcId visual);

        /// <summary>
        /// Adds nextVisual to the pair AddTextureMapVisual takes, in the same argument position as
        /// InsertSceneVisual.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_InsertTextureMapVisual")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus InsertTextureMapVisual(VvcId id, VvcId visual, VvcId nextVisual);

        /// <summary>
        /// Same texture-map-and-visual pair as AddTextureMapVisual.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RemoveTextureMapVisual")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RemoveTextureMapVisual(VvcId id, VvcId visual);

        /// <summary>
        /// The caller allocates visualsSize entries, as reported by GetTextureMapVisualsSize.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTextureMapVisuals")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTextureMapVisuals(VvcId id, int visualsSize, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] visuals);

        /// <summary>
        /// Returns the count used to size the array for GetTextureMapVisuals.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTextureMapVisualsSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTextureMapVisualsSize(VvcId id, out int visualsSize);

        /// <summary>
        /// Takes the same sl and su pair that CreateTextureMap takes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetTextureMapSlabBounds")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetTextureMapSlabBounds(VvcId id, double sl, double su);

        /// <summary>
        /// Returns sl before su.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTextureMapSlabBounds")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTextureMapSlabBounds(VvcId id, out double sl, out double su);
        #endregion

        //--------------------
        // Tube
        //--------------------

        #region Tube

        [DllImport(VvcDll, EntryPoint = "VVC_CreateTube")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateTube(out VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Point[] c, double px, double py, double pz, double eyl, double eyu);

        /// <summary>
        /// Point array tied to n at index 1, copied in only.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetTubeCentreLine")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetTubeCentreLine(VvcId id, int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Point[] c);

        /// <summary>
        /// The caller allocates n Points, sized with GetTubeCentreLineSize, and they are filled in
        /// place.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTubeCentreLine")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTubeCentreLine(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Point[] c);

        /// <summary>
        /// Returns the point count to use as n in GetTubeCentreLine.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTubeCentreLineSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTubeCentreLineSize(VvcId id, out int n);

        /// <summary>
        /// px, py and pz are the triple that follows the centre line in CreateTube.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetTubeProjection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetTubeProjection(VvcId id, double px, double py, double pz);

        /// <summary>
        /// Returns px, py and pz through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTubeProjection")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTubeProjection(VvcId id, out double px, out double py, out double pz);

        /// <summary>
        /// Two values, eyl and eyu, matching the last two arguments of CreateTube. Tubes take no
        /// ex.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetTubeExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetTubeExtent(VvcId id, double eyl, double eyu);

        /// <summary>
        /// Returns eyl before eyu.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetTubeExtent")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetTubeExtent(VvcId id, out double eyl, out double eyu);
        #endregion

        //--------------------
        // Visual
        //--------------------

        #region Visual

        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualAverage")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualAverage(out VvcId id, VvcId volume, VvcId filter, VvcId cuts, VvcId mask, double threshold, VvcId colourMap, VvcId opacityMap);

        /// <summary>
        /// Same parameter list as CreateVisualAverage; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualMaximum")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualMaximum(out VvcId id, VvcId volume, VvcId filter, VvcId cuts, VvcId mask, double threshold, VvcId colourMap, VvcId opacityMap);

        /// <summary>
        /// Same parameter list as CreateVisualAverage; only the native export differs.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualMinimum")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualMinimum(out VvcId id, VvcId volume, VvcId filter, VvcId cuts, VvcId mask, double threshold, VvcId colourMap, VvcId opacityMap);

        /// <summary>
        /// Adds gradient after filter, a scalar opacity after threshold and an appearance at the
        /// end, and takes no colour or opacity map.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualIsoSurface")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualIsoSurface(out VvcId id, VvcId volume, VvcId filter, VvcId gradient, VvcId cuts, VvcId mask, double threshold, double opacity, VvcId appearance);

        /// <summary>
        /// Takes no threshold, unlike CreateVisualAverage.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualDirectVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualDirectVolume(out VvcId id, VvcId volume, VvcId filter, VvcId cuts, VvcId mask, VvcId colourMap, VvcId opacityMap);

        /// <summary>
        /// Combines a gradient, colour and opacity maps, and an appearance in one call.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualSurfaceVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualSurfaceVolume(out VvcId id, VvcId volume, VvcId filter, VvcId gradient, VvcId cuts, VvcId mask, VvcId colourMap, VvcId opacityMap, VvcId appearance);

        /// <summary>
        /// Has the same first eight parameters as CreateVisualSurfaceVolume, but gradientMap takes
        /// the place of appearance.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualGradientVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualGradientVolume(out VvcId id, VvcId volume, VvcId filter, VvcId gradient, VvcId cuts, VvcId mask, VvcId colourMap, VvcId opacityMap, VvcId gradientMap);

        /// <summary>
        /// Has no filter argument, unlike the other Create* calls in this group that take a volume.
        /// gradientPower comes last.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualContourVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualContourVolume(out VvcId id, VvcId volume, VvcId gradient, VvcId cuts, VvcId mask, double threshold, VvcId colourMap, VvcId opacityMap, double gradientPower);

        /// <summary>
        /// Takes a model handle where the other constructors take a volume, together with cuts,
        /// grid and appearance.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualModel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualModel(out VvcId id, VvcId model, VvcId cuts, VvcId grid, VvcId appearance);

        /// <summary>
        /// Takes a single intensityMap instead of separate colour and opacity maps.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVisualSummedIntensity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVisualSummedIntensity(out VvcId id, VvcId volume, VvcId filter, VvcId cuts, VvcId mask, VvcId intensityMap);

        /// <summary>
        /// Each Set/Get pair from here to the end of the group addresses one attribute of an
        /// existing visual. Each getter returns its value through an out parameter.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualVolume(VvcId id, VvcId volume);

        /// <summary>
        /// Returns the visual's volume handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualVolume(VvcId id, out VvcId volume);

        /// <summary>
        /// Replaces the filter handle given at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualFilter")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualFilter(VvcId id, VvcId filter);

        /// <summary>
        /// Returns the visual's filter handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualFilter")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualFilter(VvcId id, out VvcId filter);

        /// <summary>
        /// Only some constructors take a gradient at creation. This setter is how the others would
        /// receive one.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualGradient")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualGradient(VvcId id, VvcId gradient);

        /// <summary>
        /// Returns the visual's gradient handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualGradient")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualGradient(VvcId id, out VvcId gradient);

        /// <summary>
        /// Takes one cuts handle, which may be a single cut or a combination made by
        /// CreateCutIntersection or CreateCutUnion, since all are VvcId.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualCuts")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualCuts(VvcId id, VvcId cuts);

        /// <summary>
        /// Returns the visual's cuts handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualCuts")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualCuts(VvcId id, out VvcId cuts);

        /// <summary>
        /// Replaces the mask handle given at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualMask")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualMask(VvcId id, VvcId mask);

        /// <summary>
        /// Returns the visual's mask handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualMask")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualMask(VvcId id, out VvcId mask);

        /// <summary>
        /// The same scalar that the average, maximum, minimum, iso-surface and contour constructors
        /// take.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualThreshold")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualThreshold(VvcId id, double threshold);

        /// <summary>
        /// Returns the threshold through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualThreshold")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualThreshold(VvcId id, out double threshold);

        /// <summary>
        /// Scalar opacity, which CreateVisualIsoSurface takes at creation. This is separate from
        /// the opacity map handle below.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualOpacity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualOpacity(VvcId id, double opacity);

        /// <summary>
        /// Returns the scalar opacity through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualOpacity")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualOpacity(VvcId id, out double opacity);

        /// <summary>
        /// Replaces the colour-map handle given at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualColourMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualColourMap(VvcId id, VvcId colourMap);

        /// <summary>
        /// Returns the visual's colour-map handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualColourMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualColourMap(VvcId id, out VvcId colourMap);

        /// <summary>
        /// Takes a handle, unlike SetVisualOpacity, which takes a scalar.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualOpacityMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualOpacityMap(VvcId id, VvcId opacityMap);

        /// <summary>
        /// Returns the visual's opacity-map handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualOpacityMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualOpacityMap(VvcId id, out VvcId opacityMap);

        /// <summary>
        /// gradientMap is the last argument of CreateVisualGradientVolume.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualGradientMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualGradientMap(VvcId id, VvcId gradientMap);

        /// <summary>
        /// Returns the gradient-map handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualGradientMap")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualGradientMap(VvcId id, out VvcId gradientMap);

        /// <summary>
        /// gradientPower is the last argument of CreateVisualContourVolume.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualGradientPower")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualGradientPower(VvcId id, double gradientPower);

        /// <summary>
        /// Returns gradientPower through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualGradientPower")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualGradientPower(VvcId id, out double gradientPower);

        /// <summary>
        /// Takes the same kind of model handle that CreateVisualModel takes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualModel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualModel(VvcId id, VvcId model);

        /// <summary>
        /// Returns the visual's model handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualModel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualModel(VvcId id, out VvcId model);

        /// <summary>
        /// Grid handle, as passed to CreateVisualModel.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualGrid(VvcId id, VvcId grid);

        /// <summary>
        /// Returns the visual's grid handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualGrid(VvcId id, out VvcId grid);

        /// <summary>
        /// Appearance handle, as taken by the iso-surface, surface-volume and model constructors.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVisualAppearance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVisualAppearance(VvcId id, VvcId appearance);

        /// <summary>
        /// Returns the visual's appearance handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVisualAppearance")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVisualAppearance(VvcId id, out VvcId appearance);

        #endregion

        //--------------------
        // Volume
        //--------------------

        #region Volume

        public delegate ReturnStatus VolumeAccessBrickSignature(nint accessProvider, int ox, int oy, int oz, int cx, int cy, int cz, nint v, [In, Out, MarshalAs(UnmanagedType.U1)] ref bool cancel);

        /// <summary>
        /// Takes the same provider, ox to oz and cx to cz arguments as VolumeAccessBrickSignature,
        /// without the buffer and cancel flag, so an implementation receives the same brick
        /// description in both.
        /// </summary>
        public delegate ReturnStatus VolumeDeaccessBrickSignature(nint accessProvider, int ox, int oy, int oz, int cx, int cy, int cz);

        /// <summary>
        /// cancel is one byte, passed in both directions: native code passes a value in and reads
        /// back whatever the callback stored.
        /// </summary>
        public delegate ReturnStatus VolumeAccessGeometrySignature(nint accessProvider, VvcId geometry, nint v, [In, Out, MarshalAs(UnmanagedType.U1)] ref bool cancel);

        /// <summary>
        /// Geometry counterpart of VolumeDeaccessBrickSignature: the provider and the geometry
        /// handle, with no buffer.
        /// </summary>
        public delegate ReturnStatus VolumeDeaccessGeometrySignature(nint accessProvider, VvcId geometry);

        /// <summary>
        /// The return attribute makes the bool a single byte on return, matching the other bool
        /// marshalling in this class.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool VolumeIsComposedSignature(nint accessProvider);

        /// <summary>
        /// Returns void, so releasing the provider has no way to report failure to native code.
        /// </summary>
        public delegate void VolumeFreeAccessProviderSignature(nint accessProvider);

        /// <summary>
        /// v is a single pointer. vl and vu form the value-domain pair that SetVolumeValueDomain
        /// can change later.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVolume(out VvcId id, VvcId grid, ValueType t, int ra, int nx, int ny, int nz, IntPtr v, double vl, double vu);

        /// <summary>
        /// v is an int here, not a pointer as in CreateVolume. The other arguments match
        /// CreateVolume.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVolumeIncremental")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVolumeIncremental(out VvcId id, VvcId grid, ValueType t, int ra, int nx, int ny, int nz, int v, double vl, double vu);

        /// <summary>
        /// Same parameters as CreateVolume. The IntPtr is passed through as-is, so whatever it
        /// points to is not pinned by the marshaller.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVolumeShared")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVolumeShared(out VvcId id, VvcId grid, ValueType t, int ra, int nx, int ny, int nz, IntPtr v, double vl, double vu);

        /// <summary>
        /// Same parameters as CreateVolumeIncremental, with v again an int.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVolumeSharedIncremental")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVolumeSharedIncremental(out VvcId id, VvcId grid, ValueType t, int ra, int nx, int ny, int nz, int v, double vl, double vu);

        /// <summary>
        /// Each delegate is turned into a native function pointer for the call, but the marshaller
        /// does not keep the delegate alive afterwards. The caller must hold references to all six,
        /// for example in fields, for as long as the volume may call them, the same way the static
        /// fields hold the allocator callbacks.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_CreateVolumeSharedVolatile")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus CreateVolumeSharedVolatile(out VvcId id, VvcId grid, ValueType t, int ra, int nx, int ny, int nz, int v, double vl, double vu, IntPtr accessProvider, VolumeAccessBrickSignature accessBrickFunction, VolumeDeaccessBrickSignature deaccessBrickFunction, VolumeAccessGeometrySignature accessGeometryFunction, VolumeDeaccessGeometrySignature deaccessGeometryFunction, VolumeIsComposedSignature isComposedFunction, VolumeFreeAccessProviderSignature freeAccessProviderFunction);

        /// <summary>
        /// Replaces the grid handle given at creation.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVolumeGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVolumeGrid(VvcId id, VvcId grid);

        /// <summary>
        /// Returns the volume's grid handle through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeGrid")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeGrid(VvcId id, out VvcId grid);

        /// <summary>
        /// Takes an array of pointers rather than one buffer. An IntPtr[] goes to native code as a
        /// contiguous block of pointer-sized entries, 8 bytes each in a 64-bit process.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVolumeData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVolumeData(VvcId id, ValueType t, int ra, int nx, int ny, int nz, IntPtr[] v);

        /// <summary>
        /// SizeParamIndex 5 binds the pointer array to nz, so it has nz entries. The caller
        /// allocates it, and [Out] returns the pointer values native code stores there.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeData(VvcId id, ValueType t, int ra, int nx, int ny, int nz, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] IntPtr[] v);

        /// <summary>
        /// Addresses a single slice through iz with one buffer p of nx by ny values.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVolumeSliceData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVolumeSliceData(VvcId id, ValueType t, int ra, int nx, int ny, int iz, IntPtr p);

        /// <summary>
        /// Same arguments as SetVolumeSliceData. p must point to a buffer large enough for one
        /// slice.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeSliceData")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeSliceData(VvcId id, ValueType t, int ra, int nx, int ny, int iz, IntPtr p);

        /// <summary>
        /// Returns the volume's type as the integer form of ValueType.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeValueType")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeValueType(VvcId id, out ValueType t);

        /// <summary>
        /// Returns the volume's ra value.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeRowAllocation")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeRowAllocation(VvcId id, out int ra);

        /// <summary>
        /// Returns the three dimensions in x, y, z order.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeSize(VvcId id, out int nx, out int ny, out int nz);

        /// <summary>
        /// vl and vu are the same pair that ends every volume constructor.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVolumeValueDomain")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVolumeValueDomain(VvcId id, double vl, double vu);

        /// <summary>
        /// Returns vl before vu.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeValueDomain")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeValueDomain(VvcId id, out double vl, out double vu);

        /// <summary>
        /// Here cx, cy and cz come before ox, oy and oz, the reverse of the brick callbacks, which
        /// take ox, oy, oz first. All six are ints, so a swap compiles.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_VolumeCreateMinimumSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus VolumeCreateMinimumSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId minimum);

        /// <summary>
        /// Same c-then-o order as VolumeCreateMinimumSubVolume.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_VolumeCreateMaximumSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus VolumeCreateMaximumSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId maximum);

        /// <summary>
        /// Same c-then-o order as VolumeCreateMinimumSubVolume.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_VolumeCreateAverageSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus VolumeCreateAverageSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId average);

        /// <summary>
        /// Has the same six ints as VolumeCreateMinimumSubVolume but returns no handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddVolumeMinimumSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddVolumeMinimumSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz);

        /// <summary>
        /// Same six ints, again with no handle returned.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddVolumeMaximumSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddVolumeMaximumSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz);

        /// <summary>
        /// Exists only in Add and Get forms. There is no matching VolumeCreate or Size binding for
        /// min-max.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddVolumeMinMaxSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddVolumeMinMaxSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz);

        /// <summary>
        /// Same six ints, with no handle returned.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_AddVolumeAverageSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus AddVolumeAverageSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz);

        /// <summary>
        /// Same six ints, with the handle returned through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMinimumSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMinimumSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId minimum);

        /// <summary>
        /// Same six ints, with the handle returned through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMaximumSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMaximumSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId maximum);

        /// <summary>
        /// Returns two handles, minimum then maximum, from one call.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMinMaxSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMinMaxSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId minimum, out VvcId maximum);

        /// <summary>
        /// Same six ints, with the handle returned through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeAverageSubVolume")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeAverageSubVolume(VvcId id, int cx, int cy, int cz, int ox, int oy, int oz, out VvcId average);

        /// <summary>
        /// Returns the count used to size the array for GetVolumeMinimumSubVolumes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMinimumSubVolumesSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMinimumSubVolumesSize(VvcId id, out int n);

        /// <summary>
        /// Returns the count used to size the array for GetVolumeMaximumSubVolumes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMaximumSubVolumesSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMaximumSubVolumesSize(VvcId id, out int n);

        /// <summary>
        /// Returns the count used to size the array for GetVolumeAverageSubVolumes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeAverageSubVolumesSize")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeAverageSubVolumesSize(VvcId id, out int n);

        /// <summary>
        /// The caller allocates n handles, and SizeParamIndex 1 ties the array to n.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMinimumSubVolumes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMinimumSubVolumes(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] minimums);

        /// <summary>
        /// Same array pattern as GetVolumeMinimumSubVolumes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeMaximumSubVolumes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeMaximumSubVolumes(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] maximums);

        /// <summary>
        /// Same array pattern as GetVolumeMinimumSubVolumes.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeAverageSubVolumes")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeAverageSubVolumes(VvcId id, int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] VvcId[] averages);

        /// <summary>
        /// The same lifetime rule as CreateVolumeSharedVolatile applies: keep all six delegates
        /// referenced for as long as the volume may call them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_SetVolumeAccessProvider")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus SetVolumeAccessProvider(VvcId id, IntPtr accessProvider, VolumeAccessBrickSignature accessBrickFunction, VolumeDeaccessBrickSignature deaccessBrickFunction, VolumeAccessGeometrySignature accessGeometryFunction, VolumeDeaccessGeometrySignature deaccessGeometryFunction, VolumeIsComposedSignature isComposedFunction, VolumeFreeAccessProviderSignature freeAccessProvider);

        /// <summary>
        /// The out delegates are built by the marshaller from the function pointers native code
        /// returns. The provider comes back as a raw IntPtr.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_GetVolumeAccessProvider")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus GetVolumeAccessProvider(VvcId id, out IntPtr accessProvider, out VolumeAccessBrickSignature accessBrickFunction, out VolumeDeaccessBrickSignature deaccessBrickFunction, out VolumeAccessGeometrySignature accessGeometryFunction, out VolumeDeaccessGeometrySignature deaccessGeometryFunction, out VolumeIsComposedSignature isComposedFunction, out VolumeFreeAccessProviderSignature freeAccessProviderFunction);

        #endregion

        //--------------------
        // Status
        //---------------------

        #region Status

        public enum ReturnStatus
        {
            /// <summary>
            /// OK is 0 and each later member is one higher, up to CannotSubSamble at 22. Native
            /// code returns these integers, so the member order must stay as it is.
            /// </summary>
            OK,
            InsufficientResources,
            InsufficientMemory,
            OutOfBounds,
            InvalidRequest,
            InvalidArgument,
            InvalidIdentifier,
            InvalidClass,
            InvalidGeometry,
            IncompatibleArguments,
            Nil,
            NoResult,
            EmptyResult,
            ResultClipped,
            NotImplemented,
            NotChanged,
            NotFound,
            Duplicate,
            Timeout,
            InUse,
            Failed,
            Cancelled,
            CannotSubSamble
        }

        /// <summary>
        /// The returned string is copied from a null-terminated ANSI string, which is not freed here.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_StatusMessage")]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr StatusMessageNative(VVC.ReturnStatus status);

        /// <summary>
        /// Calls the private export, and Marshal.PtrToStringAnsi turns a zero pointer into null, so
        /// callers can receive null here rather than an empty string.
        /// </summary>
        public static string StatusMessage(VVC.ReturnStatus status)
        {
            return Marshal.PtrToStringAnsi(StatusMessageNative(status));
        }

        #endregion

        //---------------
        // Render
        //-------------

        #region Render

        [DllImport(VvcDll, EntryPoint = "VVC_RenderStart")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RenderStart(VvcId id, [MarshalAs(UnmanagedType.U1)] bool highQualityRender, [MarshalAs(UnmanagedType.LPStr)] string options);
        
        /// <summary>
        /// Takes the same id as RenderStart. t and progress come back through out, and timeLimit is
        /// passed in as a double.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RenderWait")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RenderWait(VvcId id, out double t, double timeLimit, out double progress);

        /// <summary>
        /// Adds an integer pixel rectangle (px, py, ex, ey) before the same t, timeLimit and
        /// progress trio as RenderWait.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RenderPartialWait")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RenderPartialWait(VvcId id, int px, int py, int ex, int ey, out double t, double timeLimit, out double progress);

        /// <summary>
        /// Returns progress through out without the wait or time-limit arguments.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RenderProgress")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RenderProgress(VvcId id, out double progress);

        /// <summary>
        /// Takes only the render id, the same handle given to RenderStart.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_RenderCancel")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus RenderCancel(VvcId id);

        #endregion

        //------------------
        // VVC. Misc
        //----------------
        #region VVC. Misc

        [DllImport(VvcDll, EntryPoint = "VVC_Copy")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus Copy(VvcId id, out VvcId copy);

        /// <summary>
        /// Takes source first and target second, the same order as DisplayReplicate.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Assign")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus Assign(VvcId source, VvcId target);

        /// <summary>
        /// Takes only the handle. After an OK status the id should not be passed to other bindings.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Destroy")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus Destroy(VvcId id);

        /// <summary>
        /// pickedPoint comes back as the 24-byte Point struct through out. The marshaller writes
        /// its private fields directly, so the internal setters are not involved.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Pick")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus Pick(VvcId scene, double px, double py, double opacityThreshold, out VvcId pickedVisual, out Point pickedPoint);

        /// <summary>
        /// Needs no handle. Input channels go in by value and the three results come back through
        /// out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_ColourRGBToHLS")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus ColourRgbToHls(double r, double g, double b, out double h, out double l, out double s);

        /// <summary>
        /// Reverse of ColourRgbToHls, with the same no-handle, out-parameter pattern.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_ColourHLSToRGB")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus ColourHlsToRgb(double h, double l, double s, out double r, out double g, out double b);

        /// <summary>
        /// Returns the length as a plain double instead of a status, so failures have no status
        /// code here. SizeParamIndex 0 ties c to n, the first parameter.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_BezierLength")]
        [SuppressUnmanagedCodeSecurity]
        public static extern double BezierLength(int n, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Point[] c, double ac);

        #endregion

        //---------------------
        // VVC. Object
        //---------------------

        #region VVC Object

        public enum Class
        {
            /// <summary>
            /// Nil is 0 and the members count up to VolumeSharedVolatile at 53. ObjectClass returns
            /// these integers, so the member order must stay as it is.
            /// </summary>
            Nil,
            Appearance,
            AppearanceTexture,
            ColourMapRGB,
            ColourMapHLS,
            ConePyramid,
            ConeSphere,
            Cut,
            CutIntersection,
            CutUnion,
            Display,
            DisplayShared,
            DisplayDirect3D,
            Filter,
            FrameSlice,
            FrameSlab,
            FrameProjection,
            Gradient,
            Grid,
            LightSourceParallel,
            LightSourceDiverging,
            Map,
            Mask,
            MaskShared,
            Model,
            ModelFlat,
            ModelFlatRGB,
            ModelFlatHLS,
            ModelFlatTextured,
            ModelSmooth,
            ModelSmoothRGB,
            ModelSmoothHLS,
            ModelSmoothTextured,
            RibbonSlice,
            RibbonSlab,
            Scene,
            TextureMap,
            Tube,
            VisualAverage,
            VisualMaximum,
            VisualMinimum,
            VisualIsoSurface,
            VisualDirectVolume,
            VisualSurfaceVolume,
            VisualGradientVolume,
            VisualContourVolume,
            VisualModel,
            VisualSummedIntensity,
            Volume,
            VolumeIncremental,
            VolumeShared,
            VolumeSharedIncremental,
            VolumeVolatile,
            VolumeSharedVolatile
        }

        /// <summary>
        /// Returns how many native objects exist through out n.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_ObjectInstanceCount")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus ObjectInstanceCount(out int n);

        /// <summary>
        /// c is parameter 0, so SizeParamIndex 0 ties the id array to c, while n is a separate out
        /// count. An array whose length comes from ObjectInstanceCount can be passed with that
        /// length as c.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_ObjectInstances")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus ObjectInstances(int c, out int n, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] VvcId[] id);

        /// <summary>
        /// Returns the object's class as the integer form of Class.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_ObjectClass")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus ObjectClass(VvcId id, out Class cls);

        /// <summary>
        /// The name is returned as a string copied from ANSI. The native string is not freed here.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_ObjectClassName")]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr ObjectClassNameNative(VvcId id);

        /// <summary>
        /// Converts with PtrToStringAnsi, so a zero pointer from native code comes back as null.
        /// </summary>
        public static string ObjectClassName(VvcId id)
        {
            return Marshal.PtrToStringAnsi(ObjectClassNameNative(id));
        }

        #endregion

        //--------------------
        // VVC. Utilities
        //-------------------

        #region VVC. Utilities
        public delegate nint NewAllocationSignature(int size); // declare our delegate type

        /// <summary>
        /// Takes no arguments. The uint return type limits the reported amount to uint.MaxValue.
        /// </summary>
        public delegate uint AvailableAllocationSignature(); // declare our delegate type

        /// <summary>
        /// Returns an nint and reports through a one-byte out flag, matching the way the static
        /// LockAllocation field is passed to native code.
        /// </summary>
        public delegate nint LockAllocationSignature(nint allocation,

                                // note: manually control conversion - BOOL is 4 bytes, but bool in C# is 1 byte - so manually marshal!
                                [MarshalAs(UnmanagedType.U1)] out bool reallocated);

        /// <summary>
        /// Takes one nint handle and returns nothing.
        /// </summary>
        public delegate void UnlockAllocationSignature(nint allocation);

        /// <summary>
        /// Same shape as UnlockAllocationSignature: a single nint handle and no result.
        /// </summary>
        public delegate void FreeAllocationSignature(nint allocation);

        /// <summary>
        /// Returns the usage for one object as a double through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_MemoryUsage")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus MemoryUsage(VvcId id, out double u);

        /// <summary>
        /// Same as MemoryUsage without a handle, covering all objects.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_MemoryUsageTotal")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus MemoryUsageTotal(out double u);

        /// <summary>
        /// Takes no handle and returns one double through out.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_MemoryFree")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus MemoryFree(out double u);

        /// <summary>
        /// Takes all five callbacks in one call. In this class it is called only from the static
        /// constructor, using the static fields, whose lifetime keeps the function pointers valid.
        /// Any other call with new delegates would need equally long-lived references to them.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_MemorySetAllocator")]
        [SuppressUnmanagedCodeSecurity]
        public static extern ReturnStatus MemorySetAllocator(NewAllocationSignature newAlloc, LockAllocationSignature lockAlloc, UnlockAllocationSignature unlockAlloc, FreeAllocationSignature freeAlloc, AvailableAllocationSignature availableAlloc);

        /// <summary>
        /// Returns void, so no status reports an invalid id.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Reference")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void Reference(VvcId id);

        /// <summary>
        /// Counterpart to Reference with the same void return and single handle.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Dereference")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void Dereference(VvcId id);

        /// <summary>
        /// Takes one handle and returns nothing.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_Print")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void Print(VvcId id);

        /// <summary>
        /// Same as Print but with no handle, covering every object.
        /// </summary>
        [DllImport(VvcDll, EntryPoint = "VVC_PrintAll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern void PrintAll();

        #endregion
    }
}
