/*
 * Displays a texture loaded from a local name or over HTTP, optionally cropped to a rectangle and
 * stretched to an explicit size. Setting Src starts the load. Remote loads go through a static
 * list of downloaded bytes and textures, kept with the most recently requested entry first, which
 * queues callbacks while a download is in flight. RebuildContent turns texture and crop into
 * calculatedTexture and sizes one quad. Draw re-projects that quad only when the model matrix
 * version changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using velleza.geom;
using System.Linq;
using velleza.util;
using velleza.net;
using System.Text;
using Velleza.Core.core.util.Crypto;

namespace velleza {
    public class Image : UISprite
    {
        public Texture2D texture;
        private int renderFlags;
        /// <summary>
        /// A set SMOOTHING_BIT means smoothing is off, so the default flags of 0 mean smoothing on
        /// and no repeat.
        /// </summary>
        private const int SMOOTHING_BIT = 1;
        private const int REPEATX_BIT = 2;
        private const int REPEATY_BIT = 4;

        public bool Smoothing
        {
          get
          {
            return (renderFlags & Image.SMOOTHING_BIT) == 0;
          }
          set
          {
            // -SMOOTHING_BIT - SMOOTHING_BIT is -2, which is ~1, so enabling smoothing clears only
            // bit 0.
            if (value)
              renderFlags = renderFlags & -Image.SMOOTHING_BIT - Image.SMOOTHING_BIT;
            else
              renderFlags = renderFlags | Image.SMOOTHING_BIT;
          }
        }

        public bool RepeatX
        {
          get
          {
            return (renderFlags & Image.REPEATX_BIT) != 0;
          }
          set
          {
            // -REPEATX_BIT - 1 is -3, which is ~2, so disabling clears only this bit; RepeatY does
            // the same with -5, which is ~4.
            if (value)
              renderFlags = renderFlags | Image.REPEATX_BIT;
            else
              renderFlags = renderFlags & -Image.REPEATX_BIT - 1;
          }
        }

        public bool RepeatY
        {
          get
          {
            return (renderFlags & Image.REPEATY_BIT) != 0;
          }
          set
          {
            if (value)
              renderFlags = renderFlags | Image.REPEATY_BIT;
            else
              renderFlags = renderFlags & -Image.REPEATY_BIT - 1;
          }
        }

        private Quad _quad;
        private int _matrixVersion;

        public bool RemoteImageLoaded { get; internal set; }

        public Image() {
            Width = Height = 0f;
            cropRectArray = null;
            renderFlags = 0;
        }

        public Action<Sprite2D> OnComplete;

        private int[] cropRectArray;
        /// <summary>
        /// Reads four comma-separated integers, and any parts after the fourth are ignored. A null
        /// or empty value, or fewer than four parts, drops the crop and resets Width and Height to
        /// 0, so the size falls back to the texture. Every assignment marks the crop dirty for
        /// RebuildContent.
        /// </summary>
        public string CropRect {
            set {
                if (value == null || value == "") {
                    Width = Height = 0f;
                    cropRectArray = null;
                } else {
                    var parts = value.Split(",");
                    if (parts.Length >= 4) {
                        if (cropRectArray == null)
                            cropRectArray = new int[4];
                        for (int i = 0; i < 4; i++)
                            cropRectArray[i] = parts[i].ToInt();
                    } else {
                        Width = Height = 0f;
                        cropRectArray = null;
                    }
                }
                _cropDirty = true;
                MarkContentInvalid();
            }
        }

        internal Texture2D calculatedTexture;
        internal bool _cropDirty;

        internal string _Src;
        public string Src {
            get {
                return _Src;
            }
            set {
                if (value != _Src) {
                    _Src = value;
                    updateSrc();
                }
            }
        }

        /// <summary>
        /// One entry per path. Bytes stay after the download so a later request can rebuild a
        /// texture without fetching again. OnComplete gathers waiting callbacks while Loading is
        /// set.
        /// </summary>
        class RemoteImageCacheItem {
            public string Path;
            public byte[] Bytes;
            public Texture Texture;
            public Action<Texture> OnComplete;
            public bool Loading;

            public void CreateTexture(Action<Texture> handler) {
                Texture = new BytesTexture();
                Texture.load(Bytes, handler);
            }
        }

        private static List<RemoteImageCacheItem> CachedImages = new List<RemoteImageCacheItem>();

        /// <summary>
        /// Each request moves or inserts its entry at the front of the list. If a download is in
        /// flight, the callback is queued. If a texture exists, the callback runs at once. If only
        /// bytes exist, a texture is built from them for this callback. Otherwise a download
        /// starts. When it finishes, every queued callback fires once, with the new texture or with
        /// null on a null response, and the queue is emptied.
        /// </summary>
        private static void LoadRemoteTexture(string path, Action<Texture> onComplete) {
            lock (CachedImages) {
                RemoteImageCacheItem found = CachedImages.FirstOrDefault(x => x.Path == path);
                if (found == null) {
                    found = new RemoteImageCacheItem();
                    found.Path = path;
                } else {
                    CachedImages.Remove(found);
                }
                CachedImages.Insert(0, found);
                if (found.Loading) {
                    found.OnComplete += onComplete;
                    return;
                }
                if (found.Texture != null) {
                    onComplete(found.Texture);
                    return;
                }
                if (found.Bytes != null) {
                    found.CreateTexture(onComplete);
                    return;
                }
                found.Loading = true;
                found.OnComplete += onComplete;
                Http.load<byte[]>(path, response => {
                    found.Loading = false;
                    found.Bytes = response;
                    if (response != null) {
                        found.CreateTexture(tex => {
                            found.OnComplete?.Invoke(found.Texture);
                            found.OnComplete = null;
                        });
                    } else {
                        found.OnComplete?.Invoke(found.Texture);
                        found.OnComplete = null;
                    }
                });
            }
        }

        /// <summary>
        /// Returns "" when src is not cached or has no downloaded bytes; otherwise returns the MD5
        /// of the cached bytes.
        /// </summary>
        public static string RemoteImageByteHash(String src) {
            StringBuilder byteHash = new StringBuilder();
            RemoteImageCacheItem test = CachedImages.FirstOrDefault(x => x.Path == src);
            if (test == null || test.Bytes == null || test.Bytes.Length == 0) return "";
            return new MD5(test.Bytes).getMD5();
        }

        internal virtual void updateSrc() {
            RemoteImageLoaded = false;
            var s = _Src;
            if (s != null && (s.StartsWith("//") || s.StartsWith("http://") || s.StartsWith("https://")))
            {
                LoadRemoteTexture(_Src, tex => {
                    if (s != _Src) return;
                    if (tex != null) {
                        texture = Texture2D.fromTexture(tex, 0, 0, false);
                    } else {
                        texture = null;
                    }
                    setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
                    MarkContentInvalid();
                    _cropDirty = true;
                    RemoteImageLoaded = true;

                    Stage2D.I.InvokeLater(() => {
                        OnComplete?.Invoke(this);
                    });
                });
            }
            else {
                texture = s != null ? Texture2D.get(s) : null;
                setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
                MarkContentInvalid();
            }
            _cropDirty = true;
        }

        public override void RebuildContent() {
            // calculatedTexture restarts from texture when the crop is dirty or there is none, and
            // an already-applied crop is kept. If texture is still null, _cropDirty stays true, so
            // the crop is applied once the texture arrives.
            if (_cropDirty || cropRectArray == null) calculatedTexture = texture;
            if (calculatedTexture != null) {
                if (cropRectArray != null && _cropDirty) {
                    calculatedTexture = Texture2D.fromTexture2D(
                          texture,
                          cropRectArray[0],
                          cropRectArray[1],
                          cropRectArray[2],
                          cropRectArray[3],
                          null
                    );
                    _cropDirty = false;
                }
                _quad.SetTexture(calculatedTexture);
                // An explicit Width or Height wins over the texture's draw size, e.g. Width 0 with
                // drawWidth 64 gives a 64-wide quad, while Width 100 stretches it to 100.
                _quad.SetSize(
                      calculatedTexture.drawX,
                      calculatedTexture.drawY,
                      Width > 0f ? Width : calculatedTexture.drawWidth,
                      Height > 0f ? Height : calculatedTexture.drawHeight
                );
            }
            setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
            // Resetting _matrixVersion makes the next Draw refresh the quad's cached vertices
            // against the current model matrix.
            _matrixVersion = -1;
        }

        public override void Draw() {
            if (calculatedTexture != null) {
                Render2D.setBlendMode(BlendMode);
                Render2D.beginQuad(calculatedTexture.handle, Color, 1f, renderFlags);
                Matrix2D m = Render2D.getModelMatrix();
                // The quad's transformed cache is recomputed only when the model matrix version
                // differs from the one it was last built with.
                if (m.CacheVersion != _matrixVersion) {
                    _quad.UpdateCache(m);
                    _matrixVersion = m.CacheVersion;
                }
                Render2D.DrawQuad(ref _quad);
            }
        }

        public override float GetNaturalWidth() {
            // Natural width is the explicit Width when positive. Otherwise it is the texture
            // width, possibly cropped, when the handle is valid, else 0; GetNaturalHeight mirrors
            // this.
            return Width > 0 ? Width : (calculatedTexture != null && calculatedTexture.handle.Valid ? calculatedTexture.width : 0);
        }

        public override float GetNaturalHeight() {
            return Height > 0 ? Height : (calculatedTexture != null && calculatedTexture.handle.Valid ? calculatedTexture.height : 0);
        }

        /// <summary>
        /// Marks the source texture, not the cropped calculatedTexture.
        /// </summary>
        public override void MarkTextures(HashSet<Texture2D> set) {
            if (texture != null) {
                set.Add(texture);
            }
            base.MarkTextures(set);
        }
    }
}
