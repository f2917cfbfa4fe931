/*
 * Loads encoded image bytes or files into textures and sprites, rescales textures by bilinear
 * sampling, and writes textures out as PNG. The path overloads check that the file exists, read
 * its bytes and pass them to the byte-array versions. Each sprite loader wraps the resulting
 * texture in a sprite that covers the whole image. Both loaders return null when the file is
 * missing or the bytes do not decode.
 */
namespace Assets.Scripts.HelperClasses
{
    using System;
    using System.IO;
    using UnityEngine;

    public static class ImageUtils
    {
        public static Sprite LoadSprite(byte[] bytes, float PixelsPerUnit = 100.0f)
        {
            Texture2D texture = LoadTexture(bytes);
            if (texture == null)
            {
                return null;
            }

            // The rect spans the full texture, and the (0,0) pivot puts the sprite's origin at its
            // bottom-left corner.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), PixelsPerUnit);
        }

        public static void LoadSprite(string filePath, Sprite destination, float PixelsPerUnit = 100.0f)
        {
            try
            {
                byte[] bytes = null;
                if (File.Exists(filePath))
                {
                    bytes = File.ReadAllBytes(filePath);
                }

                // Decodes into the sprite's existing texture in place instead of building a new
                // sprite; any exception is logged as a warning and not rethrown.
                destination.texture.LoadImage(bytes);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Unable to load sprite at filepath " + filePath + " because of exception " + ex);
            }
        }

        public static Sprite LoadSprite(string filePath, float PixelsPerUnit = 100.0f)
        {
            Texture2D texture = LoadTexture(filePath);
            if (texture == null)
            {
                return null;
            }

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), PixelsPerUnit);
        }

        public static Texture2D LoadTexture(byte[] bytes)
        {
            // 2x2 is only a starting size: LoadImage resizes the texture to the decoded image and
            // returns false when the bytes cannot be decoded.
            Texture2D tex = new Texture2D(2, 2);
            if (tex.LoadImage(bytes) == true)
            {
                return tex;
            }
            else
            {
                return null;
            }
        }

        public static Texture2D LoadTexture(string FilePath)
        {
            if (File.Exists(FilePath))
            {
                return LoadTexture(File.ReadAllBytes(FilePath));
            }
            else
            {
                return null;
            }
        }

        public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
            Color[] rpixels = result.GetPixels(0);
            // The source size cancels out, so the step is 1/targetWidth; for a target width of 256
            // each column advances u by 1/256.
            float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
            float incY = (1.0f / source.height) * ((float)source.height / targetHeight);
            for (int px = 0; px < rpixels.Length; px++)
            {
                // Pixels are laid out row by row, so px % targetWidth is the column and the
                // integer division px / targetWidth is the row; in a 4x4 target, px 9 is column 1,
                // row 2, and is sampled at uv (0.25, 0.5).
                rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * ((float)Mathf.Floor((float)(px / targetWidth))));
            }
            result.SetPixels(rpixels, 0);
            // Apply pushes the new pixels to the GPU; without it the result would render with its
            // original contents.
            result.Apply();
            return result;
        }

        public static void WriteImageToFile(Texture2D image, string fullFilePath)
        {
            try
            {
                byte[] bytes = image.EncodeToPNG();
                File.WriteAllBytes(fullFilePath, bytes);
            }
            catch (Exception ex)
            {
                Debug.Log("Failed to write image to file " + fullFilePath + ". Error: " + ex);
            }
        }
    }
}
