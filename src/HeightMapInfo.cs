using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace HeightmapCollision
{
    /// <summary>
    /// The terrain's grid of heights, centred on the world origin with terrainScale between
    /// samples. The TerrainProcessor puts one in the terrain model's Tag.
    /// </summary>
    public class HeightMapInfo
    {
        private float terrainScale;
        private float[,] heights;
        private Vector3 heightmapPosition;

        public HeightMapInfo(float[,] heights, float terrainScale)
        {
            this.heights = heights;
            this.terrainScale = terrainScale;
            heightmapPosition = new Vector3(-(heights.GetLength(0) - 1) * terrainScale / 2, 0, -(heights.GetLength(1) - 1) * terrainScale / 2);
        }

        /// <summary>
        /// The height under the world X/Z of position, blended between the four samples around it.
        /// A point off the grid takes the height of the nearest edge.
        /// </summary>
        public float GetHeight(Vector3 position)
        {
            Vector3 local = position - heightmapPosition;
            int left = (int)Math.Floor(local.X / terrainScale);
            int top = (int)Math.Floor(local.Z / terrainScale);
            left = Math.Clamp(left, 0, heights.GetLength(0) - 2);
            top = Math.Clamp(top, 0, heights.GetLength(1) - 2);

            float xNormalized = MathHelper.Clamp(local.X / terrainScale - left, 0, 1);
            float zNormalized = MathHelper.Clamp(local.Z / terrainScale - top, 0, 1);

            float topHeight = MathHelper.Lerp(heights[left, top], heights[left + 1, top], xNormalized);
            float bottomHeight = MathHelper.Lerp(heights[left, top + 1], heights[left + 1, top + 1], xNormalized);
            return MathHelper.Lerp(topHeight, bottomHeight, zNormalized);
        }
    }

    /// <summary>
    /// Reads what the pipeline's HeightMapInfoWriter wrote: the scale, the grid size, then the
    /// heights column by column.
    /// </summary>
    public class HeightMapInfoReader : ContentTypeReader<HeightMapInfo>
    {
        protected override HeightMapInfo Read(ContentReader input, HeightMapInfo existingInstance)
        {
            float terrainScale = input.ReadSingle();
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            float[,] heights = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < height; z++)
                {
                    heights[x, z] = input.ReadSingle();
                }
            }
            return new HeightMapInfo(heights, terrainScale);
        }
    }
}
