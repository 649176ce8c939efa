using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
    /// <summary>
    /// Desktop Window Manager (dwmapi.dll).
    /// </summary>
    internal static class DwmApi
    {
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        private static extern int IsCompositionEnabled(out bool enabled);

        /// <summary>
        /// True when desktop composition is on. False when it is off, or when there is no
        /// dwmapi.dll to ask (no composition then).
        /// </summary>
        public static bool DwmIsCompositionEnabled()
        {
            try
            {
                bool enabled;
                // 0 is S_OK; a failed call counts as no composition.
                return IsCompositionEnabled(out enabled) == 0 && enabled;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
