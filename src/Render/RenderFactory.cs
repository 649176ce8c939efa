/*
 * Builds render pipelines from RenderHints. A private ConfigurePipeline turns the hints into an
 * ordered list of RenderConfig entries. The list starts with one source stage (scene, mixing or
 * single image), then optional pixel stages, an orientation stage, and either GDI output or size,
 * raster and merge stages. Direct3D variants are used when the view mode and device allow. Plugin
 * delegates registered per context and under a global context may then replace the list.
 * CreatePipeline instantiates and chains the listed types, and IsCompatible rebuilds the list to
 * test whether an existing pipe still matches.
 */
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Render {

    public static class RenderFactory {
        /// <summary>
        /// Key for plugins registered without a context; ProposePipeline consults it after any
        /// specific context, so global plugins apply to every pipeline.
        /// </summary>
        private const string GLOBAL_CONTEXT = "Plugin_Global_Context";
        /// <summary>
        /// Maps a context name to its plugins in registration order; read only through
        /// Registrations, which creates it on first use.
        /// </summary>
        private static Dictionary<string, IList<Plugin>> registrations;


        /// <summary>
        /// Lazily creates the dictionary so that no caller has to handle an uninitialised registry.
        /// </summary>
        private static Dictionary<string, IList<Plugin>> Registrations {
            get {
                if (registrations == null) {
                    registrations = new Dictionary<string, IList<Plugin>>();
                }
                return registrations;
            }
        }

        public static void AddPlugin(Plugin plugin) {
            AddPlugin(GLOBAL_CONTEXT, plugin);
        }

        public static void RemovePlugin(Plugin plugin) {
            RemovePlugin(GLOBAL_CONTEXT, plugin);
        }

        /// <summary>
        /// A null or empty context registers globally. Adding the same delegate twice to one
        /// context keeps a single entry at its first position.
        /// </summary>
        public static void AddPlugin(string context, Plugin plugin) {
            if (string.IsNullOrEmpty(context)) {
                AddPlugin(plugin);
                return;
            }

            IList<Plugin> plugins;
            if (!Registrations.TryGetValue(context, out plugins)) {
                plugins = new List<Plugin>();
                Registrations[context] = plugins;
            }
            if (!plugins.Contains(plugin)) {
                plugins.Add(plugin);
            }
        }

        /// <summary>
        /// Does nothing if the context or plugin is unknown; a context whose last plugin is removed
        /// keeps an empty list in the dictionary.
        /// </summary>
        public static void RemovePlugin(string context, Plugin plugin) {
            if (string.IsNullOrEmpty(context)) {
                RemovePlugin(plugin);
                return;
            }

            IList<Plugin> plugins;
            if (Registrations.TryGetValue(context, out plugins) && plugins != null && plugins.Contains(plugin)) {
                plugins.Remove(plugin);
            }
        }

        /// <summary>
        /// Public entry point: builds the plugin-adjusted config list, then instantiates it as a
        /// chained RenderPipe.
        /// </summary>
        public static RenderPipe ConfigurePipeline(string context, IPixMap input, RenderHints hints, 
            bool minimizeCaching) {
            IList<RenderConfig> config = ConfigurePipeline(context, input, hints);
            return CreatePipeline(context, config, minimizeCaching);
        }

        private static IList<RenderConfig> ConfigurePipeline(string context, IPixMap input, RenderHints hints) {
            // Direct3D stays on only if the view mode asks for it, a device exists for NodeId, and
            // the input fits its maximum texture size. For example, a 8192x4096 input with a
            // maximum texture width of 4096 falls back to software stages.
            bool useDirect3D = hints.ViewMode.IsDirect3D;
            if (useDirect3D) {
                DxDevice dxDevice = DxDevice.GetDevice(hints.NodeId);
                if (dxDevice == null ||
                    (input != null && (input.Size.Width > dxDevice.Caps.MaxTextureWidth || 
                                       input.Size.Height > dxDevice.Caps.MaxTextureHeight))) {
                    useDirect3D = false;
                }
            }

            // Example trace: no scene, no mixing, a non-empty filter, no pixel options, software
            // view mode and no blending gives [SourceRenderer, FilterRenderer,
            // OrientationRenderer, SizeRenderer, RasterRenderer].
            IList<RenderConfig> config = new List<RenderConfig>();

            // Exactly one source stage is added; scene takes precedence over mixing, and mixing
            // over a single image.
            if (hints.Scene != null && !hints.Scene.IsEmpty) {
                if (useDirect3D && D3dSceneRenderer.CanRender) {
                    config.Add(new RenderConfig(typeof(D3dSceneRenderer), true));
  
                } else {
                    config.Add(new RenderConfig(typeof(SharedSceneRenderer), true));
                }

            } else if (hints.Mixing != null && !hints.Mixing.IsEmpty) {
                config.Add(new RenderConfig(typeof(MixingRenderer), true));

            } else {
                // Single image, not mixing.
                config.Add(new RenderConfig(typeof(SourceRenderer), true));
            }

            // Optional per-pixel stages follow the source in a fixed order; each is present only
            // when its hint is set.
            if (hints.MinimumProcessingGrayDepth != null) {
                config.Add(new RenderConfig(typeof(MinimumDepthRenderer), false));
            }

            if (hints.PixelFunction != null) {
                config.Add(new RenderConfig(typeof(FunctionRenderer), false));
            }

            if (hints.PixelShift != null) {
                config.Add(new RenderConfig(typeof(PixelShiftRenderer), false));
            }

            if (hints.Filter != null && !hints.Filter.IsEmpty) {
                if (useDirect3D && DxFilterRenderer.CanRender) {
                    config.Add(new RenderConfig(typeof(FilterRenderer), true));

                } else {
                    config.Add(new RenderConfig(typeof(FilterRenderer), true));
                }
            }

            // An orientation stage is always added, so every list built here has at least a source
            // and an orientation entry before plugins run.
            if (useDirect3D && DxOrientationRenderer.CanRender) {
                config.Add(new RenderConfig(typeof(DxOrientationRenderer), false));
            } else {
                config.Add(new RenderConfig(typeof(OrientationRenderer), false));
            }

            // GDI output ends the list with GdiRenderer and adds no size, raster or merge stages;
            // requested blending is only logged as an error.
            if (hints.ViewMode.IsGdi) {
                config.Add(new RenderConfig(typeof(GdiRenderer), false));

                if (hints.Blending != null && !hints.Blending.IsEmpty) {
                    JLog.Error = "Gdi Blending is not supported!!!";
                }
                   
            } else {
                if (useDirect3D && DxSizeRenderer.CanRender) {
                    config.Add(new RenderConfig(typeof(DxSizeRenderer), false));
                } else {
                    config.Add(new RenderConfig(typeof(SizeRenderer), true));
                }

                // The flag is reset from the view mode alone, so raster and merge stages may use
                // Direct3D even when the device or texture-size check above switched the earlier
                // stages to software.
                useDirect3D = hints.ViewMode.IsDirect3D;
                if (useDirect3D && DxRasterRenderer.CanRender) {
                    config.Add(new RenderConfig(typeof(DxRasterRenderer), false));
                } else {
                    config.Add(new RenderConfig(typeof(RasterRenderer), true));
                }

                if (hints.Blending != null && !hints.Blending.IsEmpty) {
                    if (useDirect3D && DxMergeRenderer.CanRender) {
                        config.Add(new RenderConfig(typeof(DxMergeRenderer), false));
                    } else {
                        config.Add(new RenderConfig(typeof(MergeRenderer), true));
                    }
                }
            }

            // Plugins see the fully built list last, together with the caller's opaque cookie from
            // the hints.
            config = ProposePipeline(context, config, hints.PipelineCookie);

            return config;
        }

        /// <summary>
        /// Rebuilds the config list, plugins included, from the current hints and compares only
        /// renderer types, not cache flags.
        /// </summary>
        public static bool IsCompatible(RenderPipe pipeline, IPixMap input, RenderHints hints, string context) {
            if (pipeline == null || hints == null) {
                return false;
            }

            IList<RenderConfig> config = ConfigurePipeline(context, input, hints);
            IList<System.Type> rendererTypes = pipeline.RendererTypes;
            if (config == null || rendererTypes == null) {
                return false;
            }
            
            var count = config.Count;
            if (rendererTypes.Count != count) {
                return false;
            }

            for (int i = 0; i < count; i++) {
                // The pipe lists its renderer types in reverse order of the config. For example,
                // config [Source, Orientation, Size] matches RendererTypes [Size, Orientation,
                // Source].
                var cfg = config[count - 1 - i];
                if (rendererTypes[i] != cfg.Type) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Plugins for a specific context run before global ones; a null, empty or global context
        /// runs only the global plugins.
        /// </summary>
        private static IList<RenderConfig> ProposePipeline(string context, IList<RenderConfig> config, object cookie) {
            var contexts = string.IsNullOrEmpty(context) || context == GLOBAL_CONTEXT ? 
                new []{ GLOBAL_CONTEXT } : new []{ context, GLOBAL_CONTEXT };

            for (int c = 0; c < contexts.Length; c++) {
                IList<Plugin> plugins;
                if (Registrations.TryGetValue(contexts[c], out plugins) && !Utils.IsNullOrEmpty(plugins)) {
                    foreach (var plugin in plugins) {
                        if (Notifier.LogCallbacks) {
                            JLog.Info = $"Apply plugin for {contexts[c]}: {plugin.Method.DeclaringType.FullName}";
                        }
                        // Each plugin receives the list produced by the previous one, so plugins
                        // compose. A null return keeps the current list, and an exception thrown
                        // inside a plugin surfaces wrapped by DynamicInvoke.
                        var proposalConfig = (IList<RenderConfig>) plugin.DynamicInvoke(config, cookie);
                        if (proposalConfig != null) {
                            config = proposalConfig;
                        }
                    }
                }
            }
            return config;
        }

        private static RenderPipe CreatePipeline(string context, IList<RenderConfig> config, bool minimizeCaching) {
            int i;

            // Minimised caching clears the cache flag on every entry except the last, which keeps
            // whatever the config set.
            if (minimizeCaching) {
                for (i = 0; i < config.Count - 1; i++) {
                    var cfg = config[i];
                    cfg.Cache = false;
                    // The modified copy is stored back into the list so that the cleared flag is
                    // seen by the instantiation loop.
                    config[i] = cfg;
                }
            }

            AbstractRenderer pipeline = null;
            var count = config.Count;
            for (int j = 0; j < count; j++) {
                var cfg = config[j];

                var rendererType = cfg.Type;
                var cache = cfg.Cache;
                // Each listed type must be creatable by Utils.CreateInstance and derive from
                // AbstractRenderer, or the cast fails.
                AbstractRenderer renderer = (AbstractRenderer) Utils.CreateInstance(rendererType);
                renderer.CacheEnabled = cache;
                renderer.Context = context;
                // The first renderer becomes the chain head; later ones are appended through the
                // renderer's += operator in list order.
                if (pipeline == null) {
                    pipeline = renderer;
                } else {
                    pipeline += renderer;
                }
            }
            return new RenderPipe(pipeline);
        }

        /// <summary>
        /// Plugin contract: return a replacement config list, or null to leave the list unchanged.
        /// </summary>
        public delegate IList<RenderConfig> Plugin(IList<RenderConfig> config, object cookie);
    }
}
