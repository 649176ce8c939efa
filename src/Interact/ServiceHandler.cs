/*
 * Shows a dialog for a class name, a method name and whether to reload plugins, then invokes that
 * method with the UI pane as its only argument. The settings are static, so the last confirmed
 * values prefill the next dialog.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
	using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;

	using System.Reflection;

	public class ServiceHandler : ViewAreaUIHandler
	{
		private static string className = "Jos.Tools";
		private static string method = "Handle";
		private static bool forcedLoad = false;

		public override bool HandleEvent(EventInfo info, EventArgs args)
		{
			try
			{
				HashMap hm = new HashMap();
				hm["Class Name"] = className;
				hm["Method"] = method;
				hm["Forced Load"] = forcedLoad;
				EasyDialog dlg = new EasyDialog(hm, "Service Settings", true, "Confirm",
						(EasyDialog.CallBack)null);

				if (!dlg.Canceled)
				{
					hm = dlg.InputForm;

					className = (string)hm["Class Name"];
					method = (string)hm["Method"];
					forcedLoad = (bool)hm["Forced Load"];

					if (forcedLoad)
					{
						// Forced load clears PluginManager before the type is looked up again.
						PluginManager.Clear();
					}

					Type type = PluginManager.GetType(className, true);
					if (type == null)
					{
						throw new Exception(className + " not available");
					}

					// The method must take exactly one object parameter. It is invoked with a null
					// target, so it has to be static.
					MethodInfo methodInfo = type.GetMethod(method,
							new Type[] { typeof(object) });
					if (methodInfo == null)
					{
						throw new Exception(type.FullName + " wrong version.");
					}

					methodInfo.Invoke(null, new object[] { UIPane });
				}
			}
			catch (Exception ex)
			{
				Log.JLog.Error = ex;
			}

			// Reports handled even when cancelled or when an error was logged.
			return true;
		}
	}
}
