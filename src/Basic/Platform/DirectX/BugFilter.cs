/*
 * Installs an application message filter while at least one caller has it activated. The filter
 * prints messages to the console when ShowMessages is set, and it swallows reflected
 * WM_WININICHANGE and WM_DISPLAYCHANGE messages. Activate and DeActivate keep a count, but the
 * actual add and remove happen in Update, posted with BeginInvoke to the first open form so it
 * runs on that form's UI thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
  public class BugFilter : IMessageFilter
  {
	const int WM_REFLECT        = 0x2000; //Reflected message from child
	const int WM_WININICHANGE   = 0x001A;
	const int WM_DISPLAYCHANGE  = 0x007e;

	private static IMessageFilter filter;
	private static bool showMessages = false;
	private static int activeCount = 0;

	public static bool ShowMessages
	{
	  get
	  {
		return showMessages;
	  }
	  set
	  {
		showMessages = value;
	  }
	}

	private BugFilter()
	{
	}

	private string lastMessage = "";

	public static void Activate()
	{
	  Interlocked.Increment(ref activeCount);
	  if (filter != null)
	  {
		return;
	  }
	  FormCollection forms = Application.OpenForms;
	  // With no open form nothing is posted, and the filter stays uninstalled.
	  if (forms != null)
	  {
		foreach (Form form in forms)
		{
		  if (form != null)
		  {
			form.BeginInvoke(new MethodInvoker(Update));
			break;
		  }
		}
	  }
	}

	public static void DeActivate()
	{
	  if (Interlocked.Decrement(ref activeCount) <= 0)
	  {
		// Removal waits one second and Update checks the count again, so an Activate within that
		// second keeps the filter installed.
		ThreadPool.QueueUserWorkItem(DelayedDeActivate);
	  }
	}

	private static void DelayedDeActivate(object obj)
	{
	  Utils.Sleep(1000);
	  FormCollection forms = Application.OpenForms;
	  if (forms != null)
	  {
		foreach (Form form in forms)
		{
		  if (form != null)
		  {
			form.BeginInvoke(new MethodInvoker(Update));
			break;
		  }
		}
	  }
	}

	private static void Update()
	{
	  bool anyActive = activeCount > 0;
	  if (filter != null && !anyActive)
	  {
		Application.RemoveMessageFilter(filter);
		filter = null;
		return;
	  }
	  if (filter == null)
	  {
		if (anyActive)
		{
		  filter = new BugFilter();
		  Application.AddMessageFilter(filter);
		}
	  }
	}

	public static bool IsActive()
	{
	  return filter != null;
	}

	public bool PreFilterMessage(ref System.Windows.Forms.Message m)
	{
	  if(showMessages)
	  {
		string message = m.ToString();
		// A message whose first 0x1A (26) characters of text match the previous message's prints
		// only a dot.
		if (message.Substring(0, Math.Min(message.Length, WM_WININICHANGE)) == lastMessage.Substring(0, Math.Min(lastMessage.Length, WM_WININICHANGE)))
		{
		  Console.Out.Write(".");
		}
		else
		{
		  Console.Out.WriteLine(message);
		  lastMessage = message;
		}
	  }
  	  // Returning true stops these two reflected messages from being dispatched to any window.
  	  if (m.Msg == WM_REFLECT + WM_WININICHANGE || m.Msg == WM_REFLECT + WM_DISPLAYCHANGE)
	  {
		Console.Out.Write(m);
		return true;
	  }
	  return false;
	}
  }
}
