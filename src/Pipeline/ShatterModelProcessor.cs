using System.ComponentModel;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace HeightmapCollision.Pipeline
{
    /// <summary>
    /// A model processor that puts the shatter effect (EffectFile, relative to the model's file)
    /// on every part of the model, for the monster, which sets its parameters as it draws.
    /// </summary>
    [ContentProcessor(DisplayName = "Shatter Model Processor")]
    public class ShatterModelProcessor : ModelProcessor
    {
        ContentIdentity modelIdentity;

        [DefaultValue("../Shaders/Shatter.fx")]
        public string EffectFile { get; set; } = "../Shaders/Shatter.fx";

        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            modelIdentity = input.Identity;
            GiveMaterials(input);
            return base.Process(input, context);
        }

        // Geometry without a material would be left out of ConvertMaterial.
        static void GiveMaterials(NodeContent node)
        {
            MeshContent mesh = node as MeshContent;
            if (mesh != null)
            {
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    if (geometry.Material == null)
                        geometry.Material = new BasicMaterialContent();
                }
            }
            foreach (NodeContent child in node.Children)
            {
                GiveMaterials(child);
            }
        }

        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            EffectMaterialContent shatterMaterial = new EffectMaterialContent();
            shatterMaterial.CompiledEffect = context.BuildAsset<EffectContent, CompiledEffectContent>(
                new ExternalReference<EffectContent>(EffectFile, modelIdentity), new EffectImporter(), new GlslEffect.GlslEffectProcessor());
            return shatterMaterial;
        }
    }
}
