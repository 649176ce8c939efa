using System;
using System.IO;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
	/// <summary>
	/// Represent an Effect (a memory object with resources and index buffer and textures). Despite its name,
	/// it doesn't correspond to the same type in D3D.
	/// </summary>
	/// <remarks>
	/// When this object aquires a device for the first time, it is considered initialized. Proper code should
	/// use this object's device and release resources upon receiving the device's ReleaseResources event as it
	/// signals that the device is no longer available and the user should release its resources.
	/// </remarks>
	public class DxEffect : IDisposable
	{
		/// <summary>
		/// Create a dx.Effect from a mix of DxDevice, an object and the string path to its shader file. The user
		/// param will be used to extract the file resource. It's expected to be an instance of the type that
		/// should create the Effect, but it may be and instance of another type in the project (the Type of the
		/// user instance will be used to extract the file resource from the assembly in that case). This enables a
		/// developer to use the same shader in different places.
		/// </summary>
		/// <remarks>
		/// This creates instances of DxEffect and not subclasses of it. When default creation is not enough for
		/// the user, it should use the two pass creation process.
		/// </remarks>
		/// <param name="dxDevice">the device to use</param>
		/// <param name="user">instance for which the effect is being created</param>
		/// <param name="shader">name of this instance effect resource</param>
		/// <returns>the created Effect</returns>
		public static DxEffect CreateEffect(DxDevice dxDevice, object user, string shader)
		{
			return CreateEffect(dxDevice, user, shader, null);
		}

		/// <summary>
		/// Create a dx.Effect from a mix of DxDevice, an object and the string path to its shader file. The user
		/// param will be used to extract the file resource. It's expected to be an instance of the type that
		/// should create the Effect, but it may be and instance of another type in the project (the Type of the
		/// user instance will be used to extract the file resource from the assembly in that case). This enables a
		/// developer to use the same shader in different places. Uses two pass creation process. NOTE: it must
		/// instantiate effectType via reflection.
		/// </summary>
		/// <remarks>
		/// User param needs not be of the same type as the actual creator type. There's a cache of Effects
		/// per device/type meaning that if user type is not the same, there'll be an effect per type. This
		/// allows the developer to use the same shader in different places.
		/// </remarks>
		/// <param name="dxDevice">the device to use</param>
		/// <param name="user">instance for which the effect is being created</param>
		/// <param name="shader">name of this instance effect resource</param>
		/// <param name="effectType">type of the object to be created that will hold the effect</param>
		/// <returns>the created Effect</returns>
		protected static DxEffect CreateEffect(DxDevice dxDevice, object user, string shader, Type effectType)
		{
			// Reject a null device up front, since the cache and Init both depend on it.
			if (dxDevice == null)
				throw new ArgumentNullException("dxDevice == null");

			// The public overload passes null, so plain DxEffect instances are built unless a
			// subclass names its own type.
			if (effectType == null)
				effectType = typeof(DxEffect);

			// The cache is keyed by the user's type, not the instance. Two users of the same type
			// on the same device share one effect, and each distinct user type gets its own.
			Type userType = user.GetType();
			DxEffect effect = GetEffectFromCache(dxDevice, userType);
			// On a cache hit the resource is never reopened, so one embedded stream is held per
			// type/device pair.
			if (effect != null)
				return effect;

			// The name is first resolved relative to the user type's namespace. It is then tried
			// as a full manifest name, so a shader from another namespace can still be found.
			Stream stream = userType.Assembly.GetManifestResourceStream(userType, shader);
			if (stream == null)
				stream = userType.Assembly.GetManifestResourceStream(shader);

			// A missing resource is logged and yields null rather than an exception, so callers
			// must check the result.
			if (stream == null) {
				JLog.Error = string.Format("Cannot create shader {0}, for {1}", shader, userType.Name);
				return null;
			}

			// Init runs before caching, so a cached effect always has its device, stream and
			// release hook set.
			effect = Utils.CreateInstance(effectType) as DxEffect;
			((DxEffect)effect).Init(dxDevice, stream);
			DxEffect cached;
			lock(effectCache) {
				cached = GetEffectFromCache(dxDevice, userType);
				if (cached == null)
					CacheEffect(dxDevice, userType, effect);
			}

			if (cached != null) {
				effect.Dispose();
				return cached;
			}

			return effect;
		}

		/// <summary>
		/// Gets an Effect from cache.
		/// </summary>
		/// <param name="dxDevice">device to get effect of</param>
		/// <param name="userType">type whose instances use the effect</param>
		/// <returns>read only cached Effect or null if there is none</returns>
		private static DxEffect GetEffectFromCache(DxDevice dxDevice, Type userType)
		{
			DxEffect dxEffect = null;

			// Lookups and inserts share this lock, so concurrent creation on different threads
			// sees a consistent two-level map.
			lock(effectCache) {
				if (effectCache.ContainsKey(userType)) {
					Dictionary<DxDevice, DxEffect> deviceCache = effectCache[userType];
					dxEffect = deviceCache.ContainsKey(dxDevice) ? deviceCache[dxDevice] : null;
				}

				return dxEffect;
			}
		}

		/// <summary>
		/// Caches an effect from the rest of effect cache.
		/// </summary>
		/// <param name="dxDevice">device the effect is allocate in</param>
		/// <param name="userType">user of the effect</param>
		/// <param name="effect">effect to cache</param>
		private static void CacheEffect(DxDevice dxDevice, Type userType, DxEffect effect)
		{
			lock(effectCache) {
				if (!effectCache.ContainsKey(userType))
					effectCache[userType] = new Dictionary<DxDevice, DxEffect>();

				Dictionary<DxDevice, DxEffect> deviceCache = effectCache[userType];
				// A duplicate entry means another effect was built for the same pair. The older
				// one is disposed so its device hook and stream do not leak, and the new one
				// replaces it.
				if (deviceCache.ContainsKey(dxDevice)) {
					JLog.Error = "Effect already present in cache";
					deviceCache[dxDevice].Dispose();
				}

				deviceCache[dxDevice] = effect;
			}
		}

		/// <summary>
		/// Removes an effect from the rest of effect cache, due to its disposal.
		/// </summary>
		private void ReleaseEffectFromCache()
		{
			// Only inner maps that hold this instance are touched. Each one drops the entry under
			// this effect's device, which must still be set when this runs.
			lock(effectCache) {
				foreach(Type userType in effectCache.Keys) {
					Dictionary<DxDevice, DxEffect> deviceCache = effectCache[userType];
					if (deviceCache.ContainsValue(this)) {
						deviceCache.Remove(dxDevice);
						JLog.Info = string.Format("Removed adapter:{0}, effect:{1}", this.dxDevice.Adapter, userType.Name);
					}
				}
			}
		}

		/// <summary>
		/// Gets the DxDevice device.
		/// </summary>
		public DxDevice DxDevice
		{
			get { return dxDevice; }
		}

		/// <summary>
		/// Wrap dxDevice.Device to avoid use of dxDevice.Device in subclasses.
		/// </summary>
		protected Device Device
		{
			get { return DxDevice.Device; }
		}

		/// <summary>
		/// Gets the D3D's FX effect. If effect has never been accessed, a memory object is built out of the
		/// embedded effect resource. This may throw if the effect is bogus. Dispose when not used anymore.
		/// </summary>
		/// <remarks>
		/// This will populate declaration only after effect creation. Use by subclasses in IndividualLoadUnload
		/// is advised.
		/// </remarks>
		public Effect Effect
		{
			get {
				// The lock keeps two threads from both building the D3D effect on first access.
				lock(this) {
					if (effect == null) {
						// Rewind before every rebuild, because a previous load may have left the
						// stream at its end.
						dataStream.Position = 0;
						string effectCreationErrors;

						effect = Effect.FromStream(Device, dataStream, null, null, ShaderFlags.None,
							null, out effectCreationErrors);

						// Any compiler output is treated as failure. The half-built effect stays
						// assigned, so the next access returns it without retrying.
						if (!string.IsNullOrEmpty(effectCreationErrors)) {
							string message = string.Format("DxEffect error: Could not create effect from stream: {0}",
								effectCreationErrors);

							throw new Exception(message);
						}

						// The vertex declaration is built here rather than in Init because it
						// needs the live device, and it is created only together with the effect.
						if (declare != null)
							declaration = new VertexDeclaration(Device, declare);
					}

					return effect;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DxEffect"/> class.
		/// </summary>
		/// <remarks>
		/// Prefer using the static CreateEffect methods over a public constructor to create an instance
		/// of an Effect.
		/// </remarks>
		public DxEffect()
		{
		}

		/// <summary>
		/// Initializes the effect with a device and a stream, often embedded as a file resource.
		/// </summary>
		/// <param name="dx">device to use</param>
		/// <param name="data">contents of shader file</param>
		private void Init(DxDevice dx, Stream data)
		{
			// The stream is kept open for the object's lifetime so the effect can be rebuilt
			// lazily. It is closed only in Dispose.
			dxDevice = dx;
			dataStream = data;
			// This is a virtual call, so subclasses can supply their own vertex layout, or null to
			// skip the declaration.
			declare = CreateVertexElements();
			// When the device signals ReleaseResources, this effect disposes itself and leaves the
			// cache.
			dxDevice.ReleaseResources += OnReleaseResources;
			initialized = true;
		}

		/// <summary>
		/// Executes the specified effect technique to draw a width by height rectangle with UV maps.
		/// </summary>
		/// <param name="technique">name of technique to draw with</param>
		/// <param name="width">width of the rectangle</param>
		/// <param name="height">height of the rectangle</param>
		public void Execute(string technique, int width, int height)
		{
			// The declaration must be bound before Begin so the quad's vertices are read with the
			// matching layout.
			if (declaration != null)
				Device.VertexDeclaration = declaration;

			Effect.Technique = EffectHandle.FromString(technique);
			// Begin reports how many passes the technique has. The quad is drawn once per pass,
			// and zero passes draws nothing.
			int numPasses = Effect.Begin(FX.None);
			for (int pass = 0; pass < numPasses; pass++) {
				Effect.BeginPass(pass);
				DrawQuad(width, height);
				Effect.EndPass();
			}

			Effect.End();
		}

		/// <summary>
		/// Dispose the resources used by this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Dispose the resources used by this object.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> it is an explicit disposal.</param>
		/// <remarks>
		/// We both do not use any unmanaged resources. At the same time the D3D object is not terribly expensive
		/// to create and destroy so my cost/benefit analysis led to the simpler explicit Dispose call rather than
		/// implementing a real finalizer. The benefit of the later is lost, since disposing is almost
		/// deterministic. Note that if we don't explicitly dispose, the cache will keep a reference and this won't
		/// be garbage collected, even if not rendering.
		///
		/// We turn off finalization for completeness mainly.
		/// </remarks>
		protected void Dispose(bool disposing)
		{
			if (disposed)
				return;

			// The flag is set first, so a re-entrant call through the release event returns at
			// once.
			disposed = true;
			if (disposing) {
				// Unsubscribe only after Init has run, because dxDevice is unset before that.
				if (initialized)
					dxDevice.ReleaseResources -= OnReleaseResources;

				initialized = false;

				if (effect != null) {
					// Failures while releasing D3D objects are logged, not rethrown, so the rest
					// of the cleanup still runs.
					try {
						effect.Dispose();
					} catch(Exception ex) {
						JLog.Error = ex;
					}

					effect = null;
				}

				if (declaration != null) {
					try {
						declaration.Dispose();
					} catch(Exception ex) {
						JLog.Error = ex;
					}

					declaration = null;
				}

				// This must precede clearing dxDevice, since the cache removal uses this effect's
				// device.
				ReleaseEffectFromCache();
				dxDevice = null;
				declare = null;
				dataStream.Dispose();
				GC.SuppressFinalize(this);
			} else {
				JLog.Error = "Unexpected dispose via finalizer";
			}
		}

		/// <summary>
		/// Handles the ReleaseResources event of the DxDevice object.
		/// </summary>
		/// <param name="sender">underlying device</param>
		/// <param name="args">event args</param>
		private void OnReleaseResources(object sender, EventArgs args)
		{
			Dispose(true);
		}

		/// <summary>
		/// Creates an array of VertexElement, which describe what type of Vertex the effect holds.
		/// </summary>
		protected virtual VertexElement[] CreateVertexElements()
		{
			// Two float2 elements give a 16-byte vertex: position at offset 0 and texture
			// coordinate at offset 8 (2 × 4 bytes). This matches the SimpleVertex field order.
			VertexElement[] elements = new VertexElement[] {
				new VertexElement(0, 0, DeclarationType.Float2, DeclarationMethod.Default,
					DeclarationUsage.Position, 0),
				new VertexElement(0, 8, DeclarationType.Float2, DeclarationMethod.Default,
					DeclarationUsage.TextureCoordinate, 0 ),
				VertexElement.VertexDeclarationEnd
			};

			return elements;
		}

		/// <summary>
		/// Innard structure for model, DxEffect.
		/// </summary>
		internal struct SimpleVertex
		{
			/// <summary>
			/// The field order and types must match CreateVertexElements, because
			/// DrawUserPrimitives sends this struct's raw layout.
			/// </summary>
			internal Vector2 position;
			internal Vector2 textureCoordinate;

			internal SimpleVertex(Vector2 pos, Vector2 texCoord)
			{
				position = pos;
				textureCoordinate = texCoord;
			}
		}

		/// <summary>
		/// Draws a w x h quad as a triangle list by the current device.
		/// </summary>
		/// <param name="w">width of quad</param>
		/// <param name="h">height of quad</param>
		private void DrawQuad(int w, int h)
		{
			// The -0.5 shift lines up texel centres with pixel centres under Direct3D 9
			// rasterisation rules. For w=4, h=3 the corners are (-0.5,-0.5) to (3.5,2.5), and UV
			// (0,0) maps to the top-left.
			SimpleVertex[] vertices = new SimpleVertex[] {
				new SimpleVertex(new Vector2(-0.5f    , h-0.5f), new Vector2(0, 1)),
				new SimpleVertex(new Vector2(-0.5f    , -0.5f ), new Vector2(0, 0)),
				new SimpleVertex(new Vector2(w - 0.5f , h-0.5f), new Vector2(1, 1)),
				new SimpleVertex(new Vector2(w - 0.5f , -0.5f), new Vector2(1, 0)),
			};

			// Four vertices in strip order make two triangles, hence the count of 2.
			dxDevice.Device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, vertices);
		}

		/// <summary>
		/// Finalizer; reports an unexpected disposal.
		/// </summary>
		~DxEffect()
		{
			// This path frees nothing and only reports that Dispose was never called. An
			// undisposed instance also stays reachable from the static cache.
			Dispose(false);
		}

		private DxDevice dxDevice;
		private Effect effect;
		private Stream dataStream;
		private VertexElement[] declare;
		private VertexDeclaration declaration;
		private bool initialized;
		private bool disposed;
		private static readonly Dictionary<Type, Dictionary<DxDevice, DxEffect>> effectCache = new Dictionary<Type, Dictionary<DxDevice, DxEffect>>();
	}
}
