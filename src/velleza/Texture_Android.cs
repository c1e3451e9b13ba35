/*
 * Decodes images into Android bitmaps and uploads them as OpenGL ES 2 textures, from an asset path
 * in AssetTexture or from an in-memory byte array in BytesTexture. Both load methods decode with
 * scaling and dithering off and pass any bitmap to the shared UploadBitmap. They call the
 * completion handler whether or not decoding succeeded.
 */
using System;
using System.IO;
using OpenTK.Graphics.ES20;
using GL = OpenTK.Graphics.ES20.GL;
using Android.Graphics;
using Android.Opengl;
using Android.Content;
using Velleza;

namespace velleza
{
	public class AssetTexture : Texture
    {
        private Bitmap LoadImage(Stream stream)
        {
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InScaled = false,
                InDither = false,
                InJustDecodeBounds = false,
                InPurgeable = true,
                InInputShareable = true
            };

            return BitmapFactory.DecodeStream(stream, null, options);
        }

        /// <summary>
        /// Returns the smallest power of two not below n. For example, 100 gives 128 and any n of 1
        /// or less gives 1.
        /// </summary>
        private static int pow2_size(int n)
        {
            int size = 1;
            while (size < n)
                size *= 2;
            return size;
        }
        
 		/// <summary>
 		/// The hardware size is set equal to the bitmap size, with no padding to a power of two.
 		/// This must run where a GL context is current.
 		/// </summary>
 		internal void UploadBitmap(Bitmap bmp)
        {
			_hwWidth = _width = bmp.Width;
			_hwHeight = _height = bmp.Height;
			
			glHandle = OpenTK.Graphics.ES20.GL.GenTexture();
			OpenTK.Graphics.ES20.GL.ActiveTexture(TextureUnit.Texture0);
			OpenTK.Graphics.ES20.GL.BindTexture(TextureTarget.Texture2D, glHandle);
			OpenTK.Graphics.ES20.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int) TextureWrapMode.ClampToEdge);
	        OpenTK.Graphics.ES20.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int) TextureWrapMode.ClampToEdge);
 	        OpenTK.Graphics.ES20.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int) TextureMagFilter.Linear);
			    OpenTK.Graphics.ES20.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int) TextureMagFilter.Linear);

            // An alignment of 1 lets rows of any byte width upload without padding assumptions.
            OpenTK.Graphics.ES20.GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            GLUtils.TexImage2D((int)TextureTarget.Texture2D, 0, bmp, 0);

            // The bitmap is recycled after upload, so callers must not use it again.
            bmp.Recycle();
        }

		public override void load(object args, Action<Texture> completeHandler = null)
        {
            try
            {
				Bitmap _bmp = LoadImage(GameActivity.I.Assets.Open(args.ToString()));

                if (_bmp != null)
				    UploadBitmap(_bmp);
            }catch(Exception e){
            }

            if (completeHandler != null)
                completeHandler(this);
        }
    }
    
    public class BytesTexture : AssetTexture
    {        
		public override void load(object args, Action<Texture> completeHandler = null)
        {
            try
            {
				Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options
				{
					InScaled = false,
					InDither = false,
					InJustDecodeBounds = false,
					InPurgeable = true,
					InInputShareable = true
				};

				// If args is not a byte array, `as` gives null and the MemoryStream constructor
				// throws. That exception is caught, and the handler is still called.
				var _bmp = Android.Graphics.BitmapFactory.DecodeStream(new MemoryStream(args as byte[]), null, options);

                if (_bmp != null)
				    UploadBitmap(_bmp);
            }catch(Exception e){
            }

            if (completeHandler != null)
                completeHandler(this);
        }
    }
}
