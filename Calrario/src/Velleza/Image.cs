/*
 * Draws one textured quad for a sprite, taking the texture either from a local lookup or from an
 * HTTP download held in a shared list of remote entries. Setting Src unregisters any named
 * texture-cache entry, clears the current texture and starts the load. A remote load finishes
 * through a callback that sets the texture, marks content invalid and queues OnComplete on the
 * stage. RebuildContent then cuts a crop when a crop rectangle is set, passes the result through
 * the named TextureCache if there is one, and draws it into a pooled Canvas at Width by Height
 * with the render flags as texture mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Velleza.Util.Crypto;

namespace Velleza
{
	public class Image : UISprite
	{

		/// <summary>
		/// Shared by every Image. Each request moves its entry to index 0, so entries run from most
		/// to least recently requested. LoadRemoteTexture works on it under a lock on this list.
		/// </summary>
		static List<RemoteImageCacheItem> CachedImages = new List<RemoteImageCacheItem>();

		public Texture2D texture;

		public bool RemoteImageLoaded { get; internal set; }

        /// <summary>
        /// Resolves a path to a single shared entry and hands that entry to onComplete. This
        /// happens at once if the texture exists, after texture creation if only bytes are held, or
        /// after a download that is either already running or started here. Requests arriving while
        /// Loading is set join the entry's OnComplete chain, so one download serves all of them.
        /// </summary>
        private static void LoadRemoteTexture(string path, Action<RemoteImageCacheItem> onComplete)
		{
			lock (CachedImages)
			{

				RemoteImageCacheItem found = CachedImages.FirstOrDefault(x => x.Path == path);

				if (found == null)
				{
					found = new RemoteImageCacheItem { Path = path };
				}
				else
				{
					CachedImages.Remove(found);
				}

				CachedImages.Insert(0, found);

				// A download is running, so this callback waits on the chain that the download's
				// completion invokes and then clears.
				if (found.Loading) {
					found.OnComplete += onComplete;
					return;
				}

				if (found.Texture != null)
				{
					onComplete(found);
					return;
				}

				// Bytes without a texture: the texture is built from them, and this callback goes
				// straight to CreateTexture rather than onto the OnComplete chain. Loading is not
				// set here.
				if (found.Bytes != null)
				{
					found.CreateTexture(onComplete);
					return;

				}

				found.Loading = true;
				found.OnComplete += onComplete;

				Http.load<byte[]>(path, response =>
				{

					// Loading stays set until the texture is built, so a request arriving in that
					// gap is queued on OnComplete too.
					found.Bytes = response;

					if (found.Bytes != null)
					{
						found.CreateTexture(tex =>
						{
							found.Loading = false;
							found.OnComplete?.Invoke(found);
							found.OnComplete = null;
						});
					}
					else
					{
						// A null response still completes every waiter, with Bytes and Texture
						// left null. Because Loading is cleared and nothing is cached, a later
						// request for the same path starts a new download.
						found.Loading = false;
						found.OnComplete?.Invoke(found);
						found.OnComplete = null;
					}

				});
			}

		}

        /// <summary>
        /// Bit values held in renderFlags. Smoothing is stored inverted: a clear bit means
        /// smoothing is on, so a new Image (flags 0) smooths and does not repeat.
        /// </summary>
        const int SMOOTHING_BIT = 1;
		const int REPEATX_BIT = 2;
		const int REPEATY_BIT = 4;

		internal int renderFlags;

		public bool Smoothing
		{
			get
			{
				return ((renderFlags & SMOOTHING_BIT) == 0);
			}
			set
			{
				if (value)
				{
					renderFlags &= ~SMOOTHING_BIT;
				}
				else
				{
					renderFlags |= SMOOTHING_BIT;
				}
			}
		}

		public bool RepeatX
		{
			get
			{
				return ((renderFlags & REPEATX_BIT) != 0);
			}
			set
			{
				if (value)
				{
					renderFlags |= REPEATX_BIT;
				}
				else
				{
					renderFlags &= ~REPEATX_BIT;
				}
			}
		}

		public bool RepeatY
		{
			get
			{
				return ((renderFlags & REPEATY_BIT) != 0);
			}
			set
			{
				if (value)
				{
					renderFlags |= REPEATY_BIT;
				}
				else
				{
					renderFlags &= ~REPEATY_BIT;
				}
			}
		}

		/// <summary>
		/// x, y, width and height parsed from CropRect, or null when no crop is set.
		/// </summary>
		int[] cropRectArray;

		public Image()
		{
			Width = Height = 0;
			cropRectArray = null;
			renderFlags = 0;
		}

		public string CropRect
		{


			set
			{
				// An empty value, or fewer than four comma-separated items, removes the crop and
				// resets Width and Height to 0. Items after the fourth are ignored. Example:
				// "10,20,64,32" gives x 10, y 20, width 64 and height 32.
				if (value == null || value == "")
				{
					Width = Height = 0;
					cropRectArray = null;
				}
				else
				{
					string[] items = value.Split(",");

					if (items.Length >= 4)
					{

						if (cropRectArray == null)
						{
							cropRectArray = new int[4];
						}

						// "x,y,w,h"
						for (int i = 0; i < 4; i++)
						{
							cropRectArray[i] = items[i].ToInt();
						}
					}
					else
					{
						Width = Height = 0;
						cropRectArray = null;
					}
				}

				// _cropDirty makes the next RebuildContent cut a new crop instead of reusing the
				// old one.
				_cropDirty = true;
				MarkContentInvalid();
			}
		}

		/// <summary>
		/// Name of a TextureCache that the drawn texture passes through; null skips that cache.
		/// </summary>
		public string CacheName;

		/// <summary>
		/// Set only after a successful Register, so UnregisterCache removes only an entry this
		/// image added.
		/// </summary>
		bool _registered = false;
		/// <summary>
		/// The texture actually drawn: the source, or its crop, possibly replaced by the texture
		/// the cache returns. BackgroundImageBehaviour reads it to judge opacity.
		/// </summary>
		internal Texture2D calculatedTexture;
		Texture2D croppedTexture;
		internal bool _cropDirty = true;
		internal string _Src;

		/// <summary>资源加载完成时调用</summary>
		public Action<Sprite2D> OnComplete;

		public string Src
		{
			get
			{
				return _Src;
			}

			set
			{
				// Unregister runs before _Src changes because the cache entry is keyed by the old
				// source.
				if (value != _Src)
				{
					UnregisterCache();
					_Src = value;
					updateSrc();
				}
			}
		}

		/// <summary>
		/// Returns the MD5 of a remote image's downloaded bytes. It returns an empty string when
		/// the path has no entry or no bytes yet, and it never starts a download.
		/// </summary>
		public static string RemoteImageByteHash(string src)
        {
			System.Text.StringBuilder returnValue = new System.Text.StringBuilder();
			var fetchedImage = CachedImages.Where(x => x.Path == src).FirstOrDefault();

			if (fetchedImage == null || fetchedImage.Bytes == null || fetchedImage.Bytes.Length <= 0)
				return "";

			// CREATES HASH
			Velleza.Util.Crypto.MD5 crypto = new Velleza.Util.Crypto.MD5(fetchedImage.Bytes);
			return crypto.getMD5();

		}

		internal virtual void updateSrc()
		{
			texture = calculatedTexture = null;
			RemoteImageLoaded = false;

			if (_Src != null && (_Src.StartsWith("//") || _Src.StartsWith("http://") || _Src.StartsWith("https://")))
			{
				LoadRemoteTexture(_Src, cached =>
				{

					// The Path check drops a callback whose entry is not for the current Src, for
					// example when Src changed during the download. OnComplete is then queued
					// through the stage's InvokeLater rather than called here.
					if (cached != null && cached.Path == _Src)
					{
						if (cached.Texture != null)
						{
							texture = Texture2D.fromTexture(cached.Texture);
						}
						else
						{
							texture = null;
						}

						setFlags(CommonFlags.Dirty);
						MarkContentInvalid();
						RemoteImageLoaded = true;
						Stage2D.I.InvokeLater(() => OnComplete?.Invoke(this));

					}

				});
			}
			else
			{
				texture = _Src != null ? Texture2D.get(_Src) : null;
				setFlags(CommonFlags.Dirty);
				MarkContentInvalid();
			}

			// Set for every source, so a crop set earlier is cut again from the new texture. While
			// a remote texture is still missing, no crop is cut and the flag stays set.
			_cropDirty = true;
		}

		/// <summary>
		/// Picks the texture to draw, then redraws the canvas. With no texture, it only clears an
		/// existing canvas and leaves that canvas allocated.
		/// </summary>
		public override void RebuildContent()
		{
			
			calculatedTexture = texture;

			if (calculatedTexture != null)
			{

				// The crop is made again only while _cropDirty; a later rebuild without a new crop
				// or source draws the crop made before.
				if (cropRectArray != null)
				{
					if (_cropDirty)
					{
						croppedTexture = Texture2D.fromTexture2D(texture, cropRectArray[0], cropRectArray[1], cropRectArray[2], cropRectArray[3]);
						_cropDirty = false;
					}
					calculatedTexture = croppedTexture;
				}

				// RegisterCache may swap calculatedTexture for the texture the cache returns, so
				// it runs after cropping and before drawing.
				RegisterCache();

				if (Canvas == null)
				{
					Canvas = Velleza.Canvas.Alloc();
				}

				Canvas.Clear();
				// Alpha is forced to opaque; transparency is expected to come from elsewhere.
				// The render flags' bits are the texture mode's: 1 no smoothing, 2 repeat x, 4 repeat y.
				Canvas.DrawQuad( calculatedTexture, Color | 0xff000000, 0, 0, 0, Width, Height, (Graphics.TextureMode)renderFlags);
			}
			else
			{
				if (Canvas != null)
				{
					Canvas.Clear();
				}
			}

			setFlags(CommonFlags.Dirty);

		}

		/// <summary>
		/// Acts only when CacheName names a cache that TextureCache.Get finds. It registers under
		/// _Src and draws whatever Register returns.
		/// </summary>
		private void RegisterCache()
		{
			
			if (CacheName != null)
			{
				TextureCache cache = TextureCache.Get(CacheName);
				if (cache != null)
				{
					calculatedTexture = cache.Register(_Src, calculatedTexture);
					_registered = true;
				}
			}

		}

		private void UnregisterCache()
		{
			if (CacheName != null && _Src != null)
			{
				TextureCache cache = TextureCache.Get(CacheName);
				if (cache != null && _registered)
				{
					cache.Unregister(_Src);
					_registered = false;
				}
			}
		}

		/// <summary>
		/// An explicit Width wins. Otherwise the result is the drawn texture's width, or 0 when
		/// there is no texture or its handle is invalid. Example: Width 0 and a 128-pixel-wide
		/// texture gives 128.
		/// </summary>
		public override float GetNaturalWidth()
		{
			if (Width > 0)
				return Width;
			if (calculatedTexture == null || !calculatedTexture.handle.Valid)
				return 0;
			return calculatedTexture.width;
		}

		public override float GetNaturalHeight()
		{

			if (Height > 0)
				return Height;
			if (calculatedTexture == null || !calculatedTexture.handle.Valid)
				return 0;
			return calculatedTexture.height;
		}

		/// <summary>
		/// Adds the source texture, not the cropped or cache-returned one, before the base class
		/// adds its own textures.
		/// </summary>
		public override void MarkTextures( HashSet<Texture2D> set )
		{


			if( texture != null )
			set.Add(texture);

			base.MarkTextures(set);
		}

		public override void Dispose()
		{
			UnregisterCache();
			base.Dispose();
		}

		/// <summary>
		/// One entry per remote path. It holds the downloaded bytes, the texture built from them,
		/// and the callbacks waiting while Loading is set.
		/// </summary>
		class RemoteImageCacheItem
		{
			public string Path;
			public byte[] Bytes;
			public Texture Texture;

			public Action<RemoteImageCacheItem> OnComplete;

			public bool Loading;

			/// <summary>
			/// Texture is assigned before Load reports back, and the handler receives this entry
			/// once loading completes.
			/// </summary>
			public void CreateTexture(Action<RemoteImageCacheItem> handler)
			{
				Texture = new Texture();
                this.Texture.Load(this.Bytes, tex => handler?.Invoke(this));
            }
        }

    }
}
