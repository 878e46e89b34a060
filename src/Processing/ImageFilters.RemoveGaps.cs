/*
 * Flood-fills tiles into islands and rewrites the alpha of the small ones. Every pixel is read
 * once and each tile is classified by its share of low-alpha pixels. Connected floodable tiles are
 * then gathered with a stack, and small islands are rewritten in the one shared pixel array before
 * it is written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DALTETEC.Photobomb.Processing
{
    public static partial class ImageFilters
    {
        /// <summary>
        /// Fills the gaps a key leaves: the image is cut into tiles, the tiles that hold transparent pixels are
        /// flooded into islands, and an island that covers less than IslandCoverageTreshold of the tiles is made
        /// opaque (or, without RemoveTransparency, small opaque islands are made transparent). The work is spread
        /// over frames.
        /// </summary>
        private static IEnumerator RemoveGaps(Texture2D input, RemoveGapsParameters parameters, Action<Texture2D> onComplete)
        {
            var pixels = input.GetPixels();
            var tileSize = parameters.TileSize > 0 ? parameters.TileSize : DefaultTileSize;
            // Ceiling division, so a partial strip at the right or top still gets a tile: a width
            // of 1000 with tile size 32 gives (1000 + 31) / 32 = 32 columns, and the last column
            // is only 8 pixels wide.
            var columns = (input.width + tileSize - 1) / tileSize;
            var rows = (input.height + tileSize - 1) / tileSize;
            var tileCount = columns * rows;

            // Tiles are counted row by row from the bottom left, matching the bottom-up order of
            // GetPixels; Math.Min trims the tiles on the right and top edges.
            IEnumerable<int> TilePixels(int tile)
            {
                var left = tile % columns * tileSize;
                var bottom = tile / columns * tileSize;
                for (var y = bottom; y < Math.Min(bottom + tileSize, input.height); y++)
                {
                    for (var x = left; x < Math.Min(left + tileSize, input.width); x++)
                    {
                        yield return y * input.width + x;
                    }
                }
            }

            // A tile is transparent when more than TileAlphaTreshold of its pixels are under PixelAlphaTreshold.
            var floodable = new bool[tileCount];
            for (var tile = 0; tile < tileCount; tile++)
            {
                var tilePixels = TilePixels(tile).ToList();
                var transparentShare = tilePixels.Count(p => pixels[p].a < parameters.PixelAlphaTreshold) / (float)tilePixels.Count;
                // The > comparison binds before ==, so with RemoveTransparency a mostly
                // transparent tile floods, and without it a mostly opaque tile does.
                floodable[tile] = transparentShare > parameters.TileAlphaTreshold == parameters.RemoveTransparency;
            }
            yield return null;

            FloodAction flood = (ref TileIsland island, int tileIndex, ref List<int> processedTileIndices, ref int numProcessedTiles) =>
            {
                var pending = new Stack<int>();
                pending.Push(tileIndex);
                // A tile is marked processed when it is pushed rather than when it is popped, so
                // no tile enters the stack twice.
                processedTileIndices.Add(tileIndex);
                while (pending.Count > 0)
                {
                    var tile = pending.Pop();
                    var column = tile % columns;
                    island.AddIndex(tile);
                    numProcessedTiles++;
                    // -1 stands for a missing neighbour: the column checks keep left and right
                    // from wrapping onto the next row, and the index checks keep up and down
                    // inside the grid.
                    foreach (var neighbour in new[] {
                        column > 0 ? tile - 1 : -1, column < columns - 1 ? tile + 1 : -1,
                        tile >= columns ? tile - columns : -1, tile + columns < tileCount ? tile + columns : -1 })
                    {
                        if (neighbour >= 0 && floodable[neighbour] && !processedTileIndices.Contains(neighbour))
                        {
                            processedTileIndices.Add(neighbour);
                            pending.Push(neighbour);
                        }
                    }
                }
            };

            var processed = new List<int>();
            var numProcessed = 0;
            var numProcessedAtLastFrame = 0;
            for (var tile = 0; tile < tileCount; tile++)
            {
                if (!floodable[tile] || processed.Contains(tile))
                {
                    continue;
                }

                var island = new TileIsland();
                island.Init();
                flood(ref island, tile, ref processed, ref numProcessed);

                // For example, 32 by 60 tiles with a share of 0.05 give 96, so islands of 95 tiles
                // or fewer are rewritten; only alpha changes, to fully opaque or fully
                // transparent.
                if (island.TileIndices.Count < parameters.IslandCoverageTreshold * tileCount)
                {
                    foreach (var pixel in island.TileIndices.SelectMany(TilePixels))
                    {
                        pixels[pixel].a = parameters.RemoveTransparency ? 1f : 0f;
                    }
                }

                // Some hundreds of tiles a frame.
                if (numProcessed - numProcessedAtLastFrame >= DefaultTileSize * DefaultTileSize)
                {
                    // The yield comes only after a whole island is done, so one large island still
                    // floods within a single frame.
                    numProcessedAtLastFrame = numProcessed;
                    yield return null;
                }
            }

            // This writes back into the input texture itself; Apply uploads the change before
            // onComplete receives it.
            input.SetPixels(pixels);
            input.Apply();
            onComplete(input);
        }
    }
}
