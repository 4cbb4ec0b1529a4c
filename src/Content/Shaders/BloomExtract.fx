// GLSL for the GLSL effect stand-in (see stubs/GlslEffect): keeps what is brighter than
// BloomThreshold, for SpriteBatch.
#pixel
uniform sampler2D SceneTexture;
uniform float BloomThreshold;
varying vec4 vTexCoord0;
void main()
{
    vec4 color = texture2D(SceneTexture, vTexCoord0.xy);
    gl_FragColor = clamp((color - BloomThreshold) / (1.0 - BloomThreshold), 0.0, 1.0);
}
