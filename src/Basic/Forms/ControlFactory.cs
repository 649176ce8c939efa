/*
 * Creates controls on a single background thread that owns a hidden form and runs a message loop,
 * so callers on any thread get controls bound to that thread. CreationForm starts the thread on
 * first use and waits until the form exists. Create and both Invoke overloads then marshal
 * delegates through that form, or run them directly when already on the creation thread.
 */
using System;
using System.Threading;
using Drawing = System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    public static class ControlFactory
    {
        #region Creation Form Handling
        private static Form creationForm = null;

        private class FactoryForm : Form
        {
            public FactoryForm()
            {
                // Creating the handle makes Invoke and InvokeRequired usable without showing the
                // form.
                this.CreateHandle();
            }
        }
        #endregion

        #region Interface

        private static Form CreationForm
        {
            get
            {
                if (creationForm != null)
                {
                    return creationForm;
                }
                // form creation is not allowed from non UI threads, so spawn one
                lock (typeof(ControlFactory))
                {
                    if (creationForm == null)
                    {
                        // The caller holds trigger while starting the thread, and Monitor.Wait
                        // then releases it, so the creator thread cannot pulse before the caller
                        // is waiting.
                        lock (ControlFactory.trigger)
                        {
                            Thread thread = new Thread(RunCreator)
                            {
                                Name = typeof(ControlFactory).Name,
                                IsBackground = true
                            };
                            thread.Start();
                            Monitor.Wait(ControlFactory.trigger);
                        }
                    }
                    return creationForm;
                }
            }
        }

        public static Control Create(Type type)
        {
            Control ctrl = null;
            // The control is built inside the delegate, so its handle belongs to the creation
            // thread.
            Invoke(new MethodInvoker(delegate() { ctrl = CreateControl(type); }));
            return ctrl;
        }

        public static Object Invoke(Delegate method, Object[] args)
        {
            // Calls from other threads are serialized; on the creation thread itself the
            // delegate runs directly, without the lock.
            if (InvokeRequired)
            {
                lock (typeof(ControlFactory))
                {
                    return CreationForm.Invoke(method, args);
                }
            }
            return method.DynamicInvoke(args);
        }

        public static Object Invoke(Delegate method)
        {
            if (InvokeRequired)
            {
                lock (typeof(ControlFactory))
                {
                    return CreationForm.Invoke(method);
                }
            }
            return method.DynamicInvoke(null);
        }

        public static Boolean InvokeRequired
        {
            get
            {
                return CreationForm.InvokeRequired;
            }
        }
        #endregion

        #region Ancillaries
        private static Control CreateControl(Type type)
        {
            Control ret = null;
            if (type != null)
            {
                // Needs a public parameterless constructor, and a null type gives null.
                // CreateControl makes the handle exist right away, on this thread.
                ret = type.GetConstructor(new Type[0]).Invoke(null) as Control;
                ret.CreateControl();
            }
            return ret;
        }

        private static readonly object trigger = new object();

        private static void RunCreator()
        {
            try
            {
                lock (ControlFactory.trigger)
                {
                    try
                    {
                        ControlFactory.creationForm = new FactoryForm();
                    }
                    finally
                    {
                        // The pulse runs in finally, so the waiting caller wakes even if the form
                        // constructor throws; CreationForm then returns null.
                        Monitor.Pulse(trigger);
                    }
                }
                // Runs a message loop with no main form on this thread so that later Invoke calls
                // get processed; any exception is logged through JLog.
                Application.Run();
            }
            catch (Exception e)
            {
                Log.JLog.Error = e;
            }
        }
        #endregion
    }
}
