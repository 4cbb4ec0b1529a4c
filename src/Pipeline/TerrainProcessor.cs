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
    /// is the floor, at height 0). The model is drawn with BasicEffect and carries the heights in
    /// its Tag as a HeightMapInfo, which the game uses for collision.
    /// </summary>
    [ContentProcessor(DisplayName = "Terrain Processor")]
    public class TerrainProcessor : ContentProcessor<Texture2DContent, ModelContent>
    {
        public float TerrainScale { get; set; } = 10f;
        public float TerrainBumpiness { get; set; } = 40f;

        public override ModelContent Process(Texture2DContent input, ContentProcessorContext context)
        {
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
                    heights[x, z] = (pixel.R + pixel.G + pixel.B) / (3 * 255f) * TerrainBumpiness;
                    builder.CreatePosition((x - (width - 1) / 2f) * TerrainScale, heights[x, z], (z - (height - 1) / 2f) * TerrainScale);
                }
            }

            builder.SetMaterial(new BasicMaterialContent { DiffuseColor = new Vector3(0.6f, 0.6f, 0.7f) });
            for (int z = 0; z < height - 1; z++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    AddVertex(builder, x, z, width);
                    AddVertex(builder, x + 1, z, width);
                    AddVertex(builder, x + 1, z + 1, width);

                    AddVertex(builder, x, z, width);
                    AddVertex(builder, x + 1, z + 1, width);
                    AddVertex(builder, x, z + 1, width);
                }
            }

            MeshContent terrainMesh = builder.FinishMesh();
            MeshHelper.CalculateNormals(terrainMesh, true);
            ModelContent model = context.Convert<MeshContent, ModelContent>(terrainMesh, new ModelProcessor());
            model.Tag = new HeightMapInfoContent(heights, TerrainScale);
            return model;
        }

        static void AddVertex(MeshBuilder builder, int x, int z, int width)
        {
            builder.AddTriangleVertex(x + z * width);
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

    [ContentTypeWriter]
    public class HeightMapInfoWriter : ContentTypeWriter<HeightMapInfoContent>
    {
        protected override void Write(ContentWriter output, HeightMapInfoContent value)
        {
            output.Write(value.TerrainScale);
            output.Write(value.Heights.GetLength(0));
            output.Write(value.Heights.GetLength(1));
            foreach (float height in value.Heights)
            {
                output.Write(height);
            }
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "HeightmapCollision.HeightMapInfo, HeightmapCollision";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "HeightmapCollision.HeightMapInfoReader, HeightmapCollision";
        }
    }
}
