/*
 * Defines the per-vertex data for billboard particles: a corner index, the emitter position, the
 * velocity, random bytes and the age, plus the matching VertexDeclaration and byte size that the
 * graphics device needs to read a buffer of them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Particle3DSample
{
    
    /// <summary>
    /// Custom vertex type for drawing particles as point sprites.
    /// </summary>
    internal struct ParticleVertex
    {
        /// <summary>
        /// The field order must match the offsets below: Corner takes bytes 0–3, Position 4–15,
        /// Velocity 16–27, Random 28–31 and Time 32–35, which is why SizeInBytes is 36. Reordering
        /// or resizing a field means updating both the declaration and the size.
        /// </summary>
        public Short2 Corner;           // Which corner of the billboard does this vertex represent?

        public Vector3 Position;        // World space location of the particle system emitter.        
        public Vector3 Velocity;        // Initial velocity at which the particle is moving.        
        public Color Random;            // Four random bytes, used by the shader to make each particle look different.        
        public float Time;              // Age of the particle, in seconds.        


        // Describe the layout of this vertex structure.
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );


        // Describe the size of this vertex structure.
        public const int SizeInBytes = 36;
    }
}
