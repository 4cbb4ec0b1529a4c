// GLSL for the GLSL effect stand-in (see stubs/GlslEffect): a model's texture scrolled by
// uOffset/vOffset, tinted by ambientColor and brightened by glowAmount.
#vertex
uniform mat4 world;
uniform mat4 view;
uniform mat4 projection;
uniform float uOffset;
uniform float vOffset;
uniform vec4 posFixup;
attribute vec4 position0;
attribute vec2 texcoord0;
varying vec2 uv;
void main()
{
    gl_Position = position0 * world * view * projection;
    uv = texcoord0 + vec2(uOffset, vOffset);
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
uniform sampler2D modelTexture;
uniform vec4 ambientColor;
uniform float glowAmount;
varying vec2 uv;
void main()
{
    vec4 color = texture2D(modelTexture, uv);
    gl_FragColor = vec4((color.rgb + ambientColor.rgb) * (1.0 + glowAmount) * 0.5, color.a);
}
