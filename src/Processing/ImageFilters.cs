/*
 * Pixel filters that run as coroutines over Unity textures. SmartChromaKey converts each pixel to
 * luma and two chroma values, sets alpha from the chroma distance to the key color, writes the
 * pixels back, and then passes the texture to RemoveGaps in a separate coroutine, with the tile
 * size scaled to the image width. The private types here define that pass's parameters and tile
 * groupings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ValroRa.Toolkit;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace DALTETEC.Photobomb.Processing
{
    public static partial class ImageFilters
    {
        private static readonly int DefaultTileSize = 16;
 
        /// <summary>
        /// Applies filter to each element in place, in index order.
        /// </summary>
        private static void ProcessPixels(ref Color[] pixels, Func<Color, Color> filter)
        {
            for(int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = filter(pixels[i]);
            }
        }
 
        public static IEnumerator SmartChromaKey(Texture2D input, Color keyColor, float sensitivity, float smoothing, Action<Texture2D> onComplete)
        {
            // http://stackoverflow.com/questions/7849194/video-chromakeying-method
            var pixels = input.GetPixels();
 
            // Compute constant chroma values for the chroma key color
            var keyY = 0.2989f * keyColor.r + 0.5866f * keyColor.g + 0.1145f * keyColor.b;
            // Chroma of the key color, computed once; each pixel's chroma pair is compared with
            // this pair.
            var keyCr = 0.7132f * (keyColor.r - keyY);
            var keyCb = 0.5647f * (keyColor.b - keyY);
 
            ProcessPixels(ref pixels, c =>
            {
                var y = 0.2989f * c.r + 0.5866f * c.g + 0.1145f * c.b;
                var cr = 0.7132f * (c.r - y);
                var cb = 0.5647f * (c.b - y);
                // Alpha rises with distance in the chroma plane: 0 at or below sensitivity, 1 at
                // or beyond sensitivity + smoothing, and eased in between. With sensitivity 0.1,
                // smoothing 0.1 and distance 0.15, t is 0.5 and alpha is 0.5.
                c.a = Utility.SmoothStep(sensitivity,
                                         sensitivity + smoothing,
                                         Vector2.Distance(new Vector2(cr, cb),
                                                          new Vector2(keyCr, keyCb)));
                 
                var yDist = Mathf.Abs(keyY - y);
                if (yDist > 0.25f)
                {
                    c.a = Mathf.Max(c.a * yDist, 1f);
                }
 
                return c;
            });
 
            yield return null;
            input.SetPixels(pixels);
 
            var removeTransparencyParameters = new RemoveGapsParameters();
            // A 1400-pixel-wide image gives 20-pixel tiles.
            removeTransparencyParameters.TileSize = Mathf.FloorToInt(input.width / 70f);
            removeTransparencyParameters.RemoveTransparency = true;
 
            CoroutineWorker.Run(RemoveGaps(input, removeTransparencyParameters, onComplete));
        }
 
        /// <summary>
        /// A struct that holds a list reference: Init must run before AddIndex, and copies of the
        /// struct share one list.
        /// </summary>
        private struct TileIsland
        {
            public List<int> TileIndices;
 
            public void Init()
            {
                this.TileIndices = new List<int>();
            }
 
            public void AddIndex(int index)
            {
                this.TileIndices.Add(index);
            }
        }
 
        private class RemoveGapsParameters
        {
            /// <summary>
            /// Defaults; SmartChromaKey overrides only TileSize and RemoveTransparency.
            /// </summary>
            public float PixelAlphaTreshold = 0.9f;
            public float TileAlphaTreshold = 0.01f;
            public float IslandCoverageTreshold = 0.05f;
            public int TileSize = DefaultTileSize;
            public bool RemoveTransparency = true;
        }
 
        private delegate void FloodAction(ref TileIsland island, int tileIndex, ref List<int> processedTransparentTileIndices, ref int numProcessedTransparentTiles);
 
        private static class Utility
        {
            /// <summary>
            /// Normalises x to [0, 1] between the edges and eases it with 3x² − 2x³; edge0 and
            /// edge1 must differ.
            /// </summary>
            public static float SmoothStep(float edge0, float edge1, float x)
            {
                x = Mathf.Clamp((x - edge0)/(edge1 - edge0), 0.0f, 1.0f);
                return x*x*(3 - 2*x);
            }
        }
    }
}
