/*
 * Finds optional plug-in classes by name at run time through PluginManager.GetType and calls
 * static methods on one of them by reflection, turning any failure into a logged error and a popup
 * instead of an exception.
 */
using System;
using System.Reflection;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    public sealed class ExternalTools
    {
        private static Type MAPUtilType
        {
            get
            {
                const string className = "ViewingTools.ToolBox.MAPUtil";
                Type type = PluginManager.GetType(className, true);
                return type;
            }
        }

        public static Type DXControlType
        {
            get
            {
                const string className = "ViewingTools.ToolBox.DXControl";
                Type type = PluginManager.GetType(className, false);
                return type;
            }
        }

        public static void MAPUtilInvoke(string method, Object arg)
        {
            try
            {
                Type type = MAPUtilType;
                if (null != type)
                {
                    // With no argument the method is found by name alone; with one, by name plus
                    // the argument's exact runtime type as its single parameter.
                    MethodInfo methodInfo = null == arg ? type.GetMethod(method) : type.GetMethod(method, new Type[1] {arg.GetType()});
                    if (null == methodInfo)
                    {
                        throw new Exception(type.FullName + ":" + method + " wrong version.");
                    }
                    // A null target invokes it as a static method.
                    methodInfo.Invoke(null, null == arg ? null : new Object[1] {arg});
                }
            }
            catch (Exception exception)
            {
                JLog.Error = exception;
                JLog.Popup = exception;
            }
        }
    }
}
