/*
 * STAND-IN for the HLSL effect compiler, which MGCB runs only through Windows' shader compiler.
 * This content processor takes a hand-written GLSL effect instead (imported with EffectImporter
 * from a .fx file that holds a "#vertex" and/or a "#pixel" section) and packs it into MonoGame's
 * MGFX effect format for OpenGL, so that the runtime's own Effect reader loads it.
 *
 * In the sections, "uniform <float|vec2|vec3|vec4|mat4> name;" declares an effect parameter;
 * every such parameter lives in one constant buffer ("uniform vec4 params[n]") that each shader
 * reads through a #define of the name. "uniform sampler2D name;" declares a texture parameter of
 * that name, bound to texture slots in order of declaration. Vertex attributes are named by usage
 * and index: position0, normal0, texcoord0, color0 and so on. posFixup is MonoGame's own uniform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace GlslEffect
{
    [ContentProcessor(DisplayName = "GLSL Effect (HLSL compiler stand-in)")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        class Parameter
        {
            public string Name;
            public string Type;
            public int Register;
            public int Slot;
        }

        static readonly Regex UniformDeclaration = new Regex(@"^\s*uniform\s+(float|vec2|vec3|vec4|mat4|sampler2D)\s+(\w+)\s*;\s*$", RegexOptions.Multiline);
        static readonly Regex AttributeDeclaration = new Regex(@"attribute\s+\w+\s+([a-zA-Z]+)(\d+)\s*;");

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            string code = input.EffectCode.Replace("\r\n", "\n");
            string vertexSource = Section(code, "#vertex");
            string pixelSource = Section(code, "#pixel");

            List<Parameter> parameters = new List<Parameter>();
            int registers = 0, slots = 0;
            foreach (string source in new[] { vertexSource, pixelSource })
            {
                if (source == null)
                    continue;
                foreach (Match match in UniformDeclaration.Matches(source))
                {
                    string name = match.Groups[2].Value;
                    if (name == "posFixup" || parameters.Exists(p => p.Name == name))
                        continue;
                    Parameter parameter = new Parameter { Name = name, Type = match.Groups[1].Value };
                    if (parameter.Type == "sampler2D")
                    {
                        parameter.Slot = slots++;
                    }
                    else
                    {
                        parameter.Register = registers;
                        registers += parameter.Type == "mat4" ? 4 : 1;
                    }
                    parameters.Add(parameter);
                }
            }

            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);

            // One constant buffer holds every numeric parameter.
            List<Parameter> numeric = parameters.FindAll(p => p.Type != "sampler2D");
            writer.Write(registers > 0 ? 1 : 0);
            if (registers > 0)
            {
                writer.Write("params");
                writer.Write((short)(registers * 16));
                writer.Write(numeric.Count);
                foreach (Parameter parameter in numeric)
                {
                    writer.Write(parameters.IndexOf(parameter));
                    writer.Write((ushort)(parameter.Register * 16));
                }
            }

            int shaderCount = (vertexSource != null ? 1 : 0) + (pixelSource != null ? 1 : 0);
            writer.Write(shaderCount);
            if (vertexSource != null)
                WriteShader(writer, true, vertexSource, parameters, registers);
            if (pixelSource != null)
                WriteShader(writer, false, pixelSource, parameters, registers);

            writer.Write(parameters.Count);
            foreach (Parameter parameter in parameters)
            {
                WriteParameter(writer, parameter);
            }

            // Always writes a single technique with a single pass, whatever the .fx declares,
            // whereas MonoGame's EffectProcessor writes each technique and pass that the HLSL
            // effect declares.
            writer.Write(1);
            writer.Write("Technique1");
            writer.Write(0);
            writer.Write(1);
            writer.Write("Pass1");
            writer.Write(0);
            writer.Write(vertexSource != null ? 0 : -1);
            writer.Write(pixelSource != null ? shaderCount - 1 : -1);
            // The pass gets no blend, depth-stencil or rasterizer state, so drawing keeps whatever
            // states the device already has; MonoGame's processor writes the states that a pass
            // sets in HLSL.
            writer.Write(false);
            writer.Write(false);
            writer.Write(false);

            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            writer.Flush();
            byte[] bodyBytes = body.ToArray();

            MemoryStream effect = new MemoryStream();
            BinaryWriter header = new BinaryWriter(effect);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Write((byte)10);
            header.Write((byte)0);
            // The runtime caches effects by this key, so it must differ between effects.
            header.Write(BitConverter.ToInt32(SHA256.HashData(bodyBytes), 0));
            header.Write(bodyBytes);
            return new CompiledEffectContent(effect.ToArray());
        }

        static string Section(string code, string marker)
        {
            int start = code.IndexOf(marker + "\n", StringComparison.Ordinal);
            if (start < 0)
                return null;
            start += marker.Length + 1;
            int end = code.IndexOf("\n#vertex\n", start, StringComparison.Ordinal);
            int endPixel = code.IndexOf("\n#pixel\n", start, StringComparison.Ordinal);
            if (end < 0 || (endPixel >= 0 && endPixel < end))
                end = endPixel;
            return end < 0 ? code.Substring(start) : code.Substring(start, end - start);
        }

        static void WriteShader(BinaryWriter writer, bool isVertex, string source, List<Parameter> parameters, int registers)
        {
            StringBuilder glsl = new StringBuilder();
            if (registers > 0)
            {
                glsl.AppendLine("uniform vec4 params[" + registers + "];");
            }
            foreach (Parameter parameter in parameters)
            {
                string r = "params[" + parameter.Register + "]";
                switch (parameter.Type)
                {
                    case "float": glsl.AppendLine("#define " + parameter.Name + " " + r + ".x"); break;
                    case "vec2": glsl.AppendLine("#define " + parameter.Name + " " + r + ".xy"); break;
                    case "vec3": glsl.AppendLine("#define " + parameter.Name + " " + r + ".xyz"); break;
                    case "vec4": glsl.AppendLine("#define " + parameter.Name + " " + r); break;
                    case "mat4":
                        glsl.AppendLine("#define " + parameter.Name + " mat4(params[" + parameter.Register + "], params[" + (parameter.Register + 1) +
                            "], params[" + (parameter.Register + 2) + "], params[" + (parameter.Register + 3) + "])");
                        break;
                }
            }
            // Numeric uniform declarations are replaced by the defines above; samplers stay.
            glsl.Append(UniformDeclaration.Replace(source, m => m.Groups[1].Value == "sampler2D" || m.Groups[2].Value == "posFixup" ? m.Value : ""));
            byte[] code = Encoding.ASCII.GetBytes(glsl.ToString());

            writer.Write(isVertex);
            writer.Write(code.Length);
            writer.Write(code);

            List<Parameter> samplers = parameters.FindAll(p => p.Type == "sampler2D" && Regex.IsMatch(source, @"\b" + p.Name + @"\b"));
            writer.Write((byte)samplers.Count);
            foreach (Parameter sampler in samplers)
            {
                writer.Write((byte)0);
                writer.Write((byte)sampler.Slot);
                writer.Write((byte)sampler.Slot);
                writer.Write(false);
                writer.Write(sampler.Name);
                writer.Write((byte)parameters.IndexOf(sampler));
            }

            writer.Write((byte)(registers > 0 ? 1 : 0));
            if (registers > 0)
                writer.Write((byte)0);

            MatchCollection attributes = isVertex ? AttributeDeclaration.Matches(source) : null;
            writer.Write((byte)(attributes == null ? 0 : attributes.Count));
            if (attributes != null)
            {
                foreach (Match attribute in attributes)
                {
                    writer.Write(attribute.Groups[1].Value + attribute.Groups[2].Value);
                    writer.Write((byte)Usage(attribute.Groups[1].Value));
                    writer.Write(byte.Parse(attribute.Groups[2].Value));
                    writer.Write((short)0);
                }
            }
        }

        // VertexElementUsage values.
        static int Usage(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "position": return 0;
                case "color": return 1;
                case "texcoord": return 2;
                case "normal": return 3;
                default: throw new InvalidContentException("Unknown vertex attribute usage: " + name);
            }
        }

        static void WriteParameter(BinaryWriter writer, Parameter parameter)
        {
            int rows = 1, columns = 1;
            byte parameterClass = 0, type = 3;
            switch (parameter.Type)
            {
                case "vec2": parameterClass = 1; columns = 2; break;
                case "vec3": parameterClass = 1; columns = 3; break;
                case "vec4": parameterClass = 1; columns = 4; break;
                case "mat4": parameterClass = 2; rows = 4; columns = 4; break;
                case "sampler2D": parameterClass = 3; type = 7; rows = 0; columns = 0; break;
            }
            writer.Write(parameterClass);
            writer.Write(type);
            writer.Write(parameter.Name);
            // Every parameter gets an empty semantic and no annotations; MonoGame's processor
            // carries over the semantic and annotations given in the HLSL.
            writer.Write("");
            writer.Write(0);
            writer.Write((byte)rows);
            writer.Write((byte)columns);
            writer.Write(0);
            writer.Write(0);
            if (type == 3)
            {
                // Numeric parameters always start at zero, because GLSL initializers are not read;
                // MonoGame's processor stores the initial values written in the HLSL effect.
                for (int i = 0; i < rows * columns; i++)
                    writer.Write(0f);
            }
        }
    }
}
