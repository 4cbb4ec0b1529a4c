/*
 * Builds the terrain at build time. Process reads each pixel's brightness into a grid of heights,
 * lays out one vertex per pixel, and joins neighbouring vertices into two triangles per grid cell,
 * each vertex coloured by its height. The mesh passes through the standard model processor. The
 * height grid travels in the model's Tag, and HeightMapInfoWriter serializes it in the order that
 * the game's HeightMapInfoReader reads back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace HeightmapCollision.Pipeline
{
    /// <summary>
    /// Turns a heightmap image into the terrain model: one vertex per pixel, TerrainScale apart
    /// and centred on the origin, raised by the pixel's brightness times TerrainBumpiness (black
    /// is the floor, at height 0). The model is drawn with BasicEffect, its vertex colours dark on
    /// the floor and light on the walls, and carries the heights in its Tag as a HeightMapInfo,
    /// which the game uses for collision.
    /// </summary>
    [ContentProcessor(DisplayName = "Terrain Processor")]
    public class TerrainProcessor : ContentProcessor<Texture2DContent, ModelContent>
    {
        public float TerrainScale { get; set; } = 10f;
        public float TerrainBumpiness { get; set; } = 40f;

        public override ModelContent Process(Texture2DContent input, ContentProcessorContext context)
        {
            // Converts the image so that every pixel reads as an RGBA Color, whatever format it
            // was imported in.
            input.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
            PixelBitmapContent<Color> heightfield = (PixelBitmapContent<Color>)input.Mipmaps[0];
            int width = heightfield.Width, height = heightfield.Height;

            float[,] heights = new float[width, height];
            MeshBuilder builder = MeshBuilder.StartMesh("terrain");
            for (int z = 0; z < height; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color pixel = heightfield.GetPixel(x, z);
                    // The average of the red, green and blue channels scales the height, e.g.
                    // white gives 40 with the default bumpiness and mid grey (128) about 20.1.
                    heights[x, z] = (pixel.R + pixel.G + pixel.B) / (3 * 255f) * TerrainBumpiness;
                    // Centring uses the same offset as HeightMapInfo's heightmapPosition; e.g.
                    // width 5 at scale 10 puts x at -20 to 20. Positions are created with z outer
                    // and x inner, so position index = x + z*width.
                    builder.CreatePosition((x - (width - 1) / 2f) * TerrainScale, heights[x, z], (z - (height - 1) / 2f) * TerrainScale);
                }
            }

            builder.SetMaterial(new BasicMaterialContent { VertexColorEnabled = true });
            int colorChannel = builder.CreateVertexChannel<Color>(VertexChannelNames.Color(0));
            for (int z = 0; z < height - 1; z++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    // Each cell between (x,z) and (x+1,z+1) is split along its diagonal into two
                    // triangles.
                    AddVertex(builder, colorChannel, heights, x, z);
                    AddVertex(builder, colorChannel, heights, x + 1, z);
                    AddVertex(builder, colorChannel, heights, x + 1, z + 1);

                    AddVertex(builder, colorChannel, heights, x, z);
                    AddVertex(builder, colorChannel, heights, x + 1, z + 1);
                    AddVertex(builder, colorChannel, heights, x, z + 1);
                }
            }

            MeshContent terrainMesh = builder.FinishMesh();
            // Computes normals from the triangles, replacing any existing ones.
            MeshHelper.CalculateNormals(terrainMesh, true);
            ModelContent model = context.Convert<MeshContent, ModelContent>(terrainMesh, new ModelProcessor());
            model.Tag = new HeightMapInfoContent(heights, TerrainScale);
            return model;
        }

        void AddVertex(MeshBuilder builder, int colorChannel, float[,] heights, int x, int z)
        {
            // Height as a share of full bumpiness, 0 to 1. E.g. height 20 of 40 gives 0.5, a
            // colour halfway at about (120,120,135).
            float wall = heights[x, z] / TerrainBumpiness;
            builder.SetVertexChannelData(colorChannel, Color.Lerp(new Color(40, 40, 60), new Color(200, 200, 210), wall));
            // Finds the position with the same x + z*width order used to create it.
            builder.AddTriangleVertex(x + z * heights.GetLength(0));
        }
    }

    /// <summary>
    /// The terrain's heights, as the game's HeightMapInfo reads them.
    /// </summary>
    public class HeightMapInfoContent
    {
        public float[,] Heights { get; private set; }
        public float TerrainScale { get; private set; }

        public HeightMapInfoContent(float[,] heights, float terrainScale)
        {
            Heights = heights;
            TerrainScale = terrainScale;
        }
    }

    /// <summary>
    /// Marks the writer so that the pipeline finds it for HeightMapInfoContent.
    /// </summary>
    [ContentTypeWriter]
    public class HeightMapInfoWriter : ContentTypeWriter<HeightMapInfoContent>
    {
        protected override void Write(ContentWriter output, HeightMapInfoContent value)
        {
            output.Write(value.TerrainScale);
            output.Write(value.Heights.GetLength(0));
            output.Write(value.Heights.GetLength(1));
            // A foreach over a two-dimensional array runs the last index fastest, so all z of one
            // x come before the next x. This matches the reader's loops.
            foreach (float height in value.Heights)
            {
                output.Write(height);
            }
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            // Names the game-side type and reader by assembly-qualified name, so the built content
            // is loaded as a HeightMapInfo.
            return "HeightmapCollision.HeightMapInfo, HeightmapCollision";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "HeightmapCollision.HeightMapInfoReader, HeightmapCollision";
        }
    }
}
