/*
 * Keeps the plugin controls of a LayeredPane in step with an array of plugin types. SetGfxPlugins
 * compares the new array with the stored one and uses their intersection to split the types into
 * ones to remove and ones to add. It then disposes target children whose exact runtime type is to
 * be removed and creates and adds one control per new type. Target layout is suspended during the
 * change and resumed afterwards, and the new array becomes the stored state that HasGfxPlugins
 * reports on.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    /// <summary>
    /// Manages the Gfx-Plugins of a <see cref="LayeredPane"/>.
    /// </summary>
    public class GfxPluginManager : object
    {
        private readonly LayeredPane target;

        /// <summary>
        /// Null until the first SetGfxPlugins call; afterwards it holds the array reference the
        /// caller passed in.
        /// </summary>
        private Type[] gfxPlugins = null;

        /// <summary>
        /// Determines if this instance contains GfxPlugins.
        /// </summary>
        public bool HasGfxPlugins
        {
            get
            {
                return (!Utils.IsNullOrEmpty(this.gfxPlugins));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxPluginManager"/> class.
        /// </summary>
        /// <param name="aTarget">A target.</param>
        public GfxPluginManager(LayeredPane aTarget)
        {
            this.target = aTarget;
        }

        /// <summary>
        /// Sets the GfxPlugin-Types to be contained in the target.
        /// </summary>
        /// <remarks>
        /// This method just removes/adds GfxPlugins of the target which have changed. 
        /// It does not remove controls of the target which are not GfxPlugins.
        /// </remarks>
        /// <param name="plugins">New plugins.</param>
        public bool SetGfxPlugins(Type[] plugins)
        {
            bool changed = false;

            // When Compare.Equals treats the two arrays as equal, the target is not touched and
            // the method returns false.
            if (!Compare.Equals(this.gfxPlugins, plugins))
            {
                this.target.SuspendLayout();
                // The intersection is the set of types kept. A null result is treated below as no
                // common type, so every old type is removed and every new type added.
                IList<Type> intersection = Utils.Intersect<Type>(plugins, this.gfxPlugins);

                IList<Type> remove = new List<Type>();
                IList<Type> add = new List<Type>();
                if (!Utils.IsNullOrEmpty(this.gfxPlugins))
                {
                    foreach (Type gfxPlugin in this.gfxPlugins)
                    {
                        // Example: old {A, B} and new {B, C} give intersection {B}, so remove =
                        // {A} and add = {C}; B's existing control is left in place.
                        if ((intersection == null) || (!intersection.Contains(gfxPlugin)))
                        {
                            remove.Add(gfxPlugin);
                        }
                    }
                }

                if (!Utils.IsNullOrEmpty(plugins))
                {
                    foreach (Type gfxPlugin in plugins)
                    {
                        if ((intersection == null) || (!intersection.Contains(gfxPlugin)))
                        {
                            add.Add(gfxPlugin);
                        }
                    }
                }

                if (remove.Count > 0)
                {
                    int count = target.Controls.Count;
                    // Walks backwards so removing index i cannot shift the unvisited lower
                    // indices. Matching is on exact runtime type, so non-plugin children and
                    // subclasses of a removed type stay.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        Control control = target.Controls[i];
                        Type type = control.GetType();
                        if (remove.Contains(type))
                        {
                            target.Controls.Remove(control);
                            // Removed plugin controls are disposed here rather than handed back,
                            // so they must not be reused afterwards.
                            control.Dispose();
                            changed = true;
                        }
                    }
                }

                if (add.Count > 0)
                {
                    foreach (Type gfxPlugin in add)
                    {
                        // Null entries in the new array are skipped without creating anything.
                        if(gfxPlugin != null)
                        {
                            Control control = Utils.CreateInstance(gfxPlugin) as Control;
                            if (control == null)
                            {
                                // Throwing here leaves earlier removals and additions of this call
                                // applied, layout still suspended and gfxPlugins unchanged.
                                throw new ArgumentException(gfxPlugin.Name + " is no Control");
                            }

                            if (control.Controls.Count > 0)
                            {
                                // A plugin with children is only logged as an error; it is still
                                // added.
                                JLog.Error = gfxPlugin.Name + " has children.(Not Supported)";
                            }

                            if (control.Tag == null)
                            {
                                // An untagged plugin receives the fixed tag value 24576; a tag set
                                // by the plugin itself is kept.
                                control.Tag = 24576;
                            }

                            target.Controls.Add(control);
                            changed = true;
                        }                                              
                    }
                }

                this.gfxPlugins = plugins;
                target.ResumeLayout(true);
            }
            // True only if a control was actually removed or added; e.g. a new array differing
            // only by null entries returns false but is still stored.
            return (changed);
        }      
    }
}
