#region Organization using directives

using System;
using System.Reflection;
using System.Diagnostics;
using System.Configuration;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
#region VersionInfo

public static class VersionInfo
{
    static VersionInfo()
    {
        try
        {
            Config();
        }
        catch (Exception e)
        {
            JLog.Error = e;
        }
    }

    public static string Version
    {
        get
        {
            return "Version: 1.3 (March 2010)";
        }
    }

    public static string CopyRight
    {
        get
        {
            // The year is taken from the clock at each call.
            return "COPYRIGHT(c) : " + DateTime.Now.Year + " , Example Imaging Corp.";
        }
    }

    public static string CopyRightFull
    {
        get
        {
            return CopyRight + "\n" +
                "All rights are reserved. Reproduction or transmission in whole or in part, in\n" +
                "any form or by any means, electronic, mechanical or otherwise, is prohibited\n" +
                "without the prior written consent of the copyright owner.";
        }
    }

    public static string DotNet
    {
        get
        {
            Version version = System.Environment.Version;
            return ".NET Framework:" + version.ToString(4);
        }
    }

    public static bool IsDebugBuild(Assembly assembly)
    {
        // Only an attribute of exactly the DebuggableAttribute type counts; an assembly with none
        // is reported as not a debug build.
        foreach (object attribute in assembly.GetCustomAttributes(false))
        {
            if (attribute.GetType() == typeof(DebuggableAttribute))
            {
                return ((DebuggableAttribute)attribute).IsJITTrackingEnabled;
            }
        }

        return false;
    }

    /// <summary>
    /// determine whether the runtime JIT will optimize
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    public static bool IsOptimizedBuild(Assembly assembly)
    {
        object[] attributes = assembly.GetCustomAttributes(
            typeof(DebuggableAttribute), true);

        if (Utils.IsNullOrEmpty(attributes))
        {
            // assume optimized, by default, in release mode
            return true;
        }

        DebuggableAttribute dbg = attributes[0] as DebuggableAttribute;

        // Only the first DebuggableAttribute found is checked, and optimization is reported as off
        // only when its JIT optimizer flag is set.
        if (dbg != null && dbg.IsJITOptimizerDisabled)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// use IL directly to determine if the code has been optimized
    /// or not; opcode Nop (0) means optimized
    /// if IL is not available then the compiler has optimized
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    private static bool IsOptimizedBuildFromIL(Assembly assembly)
    {
        try
        {
            Type[] types = assembly.GetTypes();

            foreach (Type type in types)
            {
                MethodInfo[] methods = type.GetMethods();

                if (methods != null && methods.Length > 0)
                {
                    // Only the first method of each type is looked at, type by type; the decision
                    // is made on the first one that has a body with IL, and types with no methods
                    // or no IL are skipped.
                    MethodBody body = methods[0].GetMethodBody();

                    if (body != null)
                    {
                        byte[] il = body.GetILAsByteArray();

                        if (il.Length > 0)
                        {
                            return il[0] != 0;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            JLog.Error = e;
        }

        // Reaching this point means no method with IL was found or loading failed, and either case
        // is reported as not optimized.
        return false;
    }

    /// <summary>
    /// Stays false unless Config found the setting.
    /// </summary>
    private static bool isProtoType;

    private static void Config()
    {
        string yes = (string)ConfigurationManager.AppSettings.Get(
            "VersionInfo." + "isProtoType");

        if (yes != null)
        {
            // Only the exact, case-sensitive text "true" turns the flag on; any other value turns
            // it off.
            isProtoType = yes.Equals("true");
        }
    }

    public static bool IsProtoType
    {
        get
        {
            return isProtoType;
        }
    }

    public static string Info
    {
        get
        {
            // Runs the attribute checks against the assembly that holds this class on every read.
            return CopyRight + "\n" +
                Version + "\n" +
                DotNet + "\n" +
                "Prototype:" + IsProtoType + "\n" +
                "Display IsDebugBuild:" + IsDebugBuild(Assembly.GetExecutingAssembly()) + "\n" +
                "Display IsOptimizedBuild:" + IsOptimizedBuild(Assembly.GetExecutingAssembly());
        }
    }
}

#endregion
}
