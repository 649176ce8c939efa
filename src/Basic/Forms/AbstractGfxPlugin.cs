/*
 * Base for transparent overlay plugins that receive class-wide notifications. At construction each
 * instance adds its ClassChanged handler to a WeakEvent kept per concrete type in a static
 * dictionary, and Dispose removes it again. The static ClassChanged(Type, object) notifies every
 * registered type assignable to the given type. By default the instance handler then requests a
 * repaint of its bounds through an Invalidater on the parent. Plugins paint nothing themselves;
 * only their child controls draw.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;


#region Documentation tags
//	<summary>
//    For creating a Plugin to the GFXPane 
//	</summary>
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    /// <summary>
    /// For creating a Plugin to the GFXPane 
    /// </summary>
    [ControlledByTqt("This private class/interface will become public. Breaking changes need review by TQT.")]
    public abstract class AbstractGfxPlugin : TransparentLayer {
        #region Fields
        /// <summary>
        /// One WeakEvent per concrete plugin type, shared by every instance of that type.
        /// </summary>
        private static readonly Dictionary<Type, WeakEvent> events = new Dictionary<Type, WeakEvent>();
        #endregion

        #region Draw

        private Invalidater invalidator;
        #endregion

        #region Events
        /// <summary>
        /// To register the events
        /// </summary>
        protected AbstractGfxPlugin() {
            Type t = this.GetType();
            // Starts as null when the type has no entry yet; the result of += is stored back under
            // the type.
            WeakEvent ev = null;
            if (events.ContainsKey(t)) {
                ev = events[t];
            }
            ev += new EventHandler(this.ClassChanged);
            events[t] = ev;
        }

        /// <summary>
        /// Check if its a viewer based tool
        /// </summary>
        /// <param name="plugin">name of the tool</param>
        /// <returns></returns>
        public static Boolean IsViewerBased(Type plugin) {
            Boolean viewerBased = false;
            // Looks the property up by name and reads it without an instance, so only a public
            // static ViewerBased yields a value; otherwise the result is false.
            PropertyInfo p = plugin.GetProperty("ViewerBased");
            if (p != null) {
                viewerBased = (Boolean)p.GetValue(null, null);
            }
            return viewerBased;
        }

        /// <summary>
        /// Default for the base class; a plugin type declares its own static ViewerBased to be
        /// reported as viewer based.
        /// </summary>
        public static Boolean ViewerBased {
            get {
                return false;
            }
        }
        #endregion

        #region Class Event
        protected class PluginEventArgs : EventArgs {
            private readonly object arg;

            public object Argument {
                get {
                    return this.arg;
                }
            }

            public PluginEventArgs(object argument) {
                this.arg = argument;
            }
        }

        protected static void ClassChanged(Type type, object arg) {
            // Matching types are gathered first, so the dictionary is not being enumerated while
            // handlers run. Passing a base type reaches every registered subclass.
            List<Type> keys = new List<Type>();
            ICollection<Type> evs = events.Keys;
            foreach (Type t in evs) {
                if (type.IsAssignableFrom(t)) {
                    keys.Add(t);
                }
            }
            foreach (Type t in keys) {
                if (events.ContainsKey(t)) {
                    WeakEvent ev = events[t];
                    ev.Notify(t, new PluginEventArgs(arg));
                }
            }
        }
        #endregion

        #region Repaint
        protected void RequestRepaint(Rectangle rect) {
            // The Invalidater is created on the first request made while a parent exists; requests
            // made before that are dropped.
            if (this.invalidator == null && this.Parent != null) {
                this.invalidator = new Invalidater(this.Parent) {
                    InvalidateChildren = true
                };
            }
            if (this.invalidator != null) {
                this.invalidator.Invalidate(rect, 200);
            }
        }

        protected void RequestRepaint() {
            this.RequestRepaint(this.Bounds);
        }

        /// <summary>
        /// With no Tag, a plugin reports the fixed level 24576 instead of the base class default;
        /// the inherited setter stores the level in Tag.
        /// </summary>
        public override Int32 Level {
            get {
                if (this.Tag == null) {
                    return 24576;
                }
                return (Int32)this.Tag;
            }
        }
        #endregion

        #region Draw events
        public override void Print(RenderEventArgs ev, Color background) {
            // nothing special to do, the plugins controls are drawn by the parent
        }

        /// <summary>
        /// Overriding without calling base also skips the painting of the controls beneath that
        /// TransparentLayer does.
        /// </summary>
        protected override void OnPaint(PaintEventArgs ev) {
            // we don't draw ourselves, because we don't own any resources (only our controls need it)
        }

        protected virtual void ClassChanged(object sender, EventArgs ev) {
            this.RequestRepaint();
        }

        /// <summary>
        /// Removes this instance's handler from its type's entry, only on an explicit dispose that
        /// has not already run.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            if (!this.IsDisposed) {
                if (disposing) {
                    Type t = this.GetType();
                    WeakEvent ev = events[t];
                    ev -= new EventHandler(this.ClassChanged);
                    events[t] = ev;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
