// GLSL for the GLSL effect stand-in (see stubs/GlslEffect): adds the blurred bloom to the scene,
// each scaled by its intensity and saturation, darkening the scene where the bloom is bright.
#pixel
uniform sampler2D BloomTexture;
uniform sampler2D BaseTexture;
uniform float BloomIntensity;
uniform float BaseIntensity;
uniform float BloomSaturation;
uniform float BaseSaturation;
varying vec4 vTexCoord0;
vec4 AdjustSaturation(vec4 color, float saturation)
{
    float grey = dot(color.rgb, vec3(0.3, 0.59, 0.11));
    return mix(vec4(grey), color, saturation);
}
void main()
{
    vec4 bloom = AdjustSaturation(texture2D(BloomTexture, vTexCoord0.xy), BloomSaturation) * BloomIntensity;
    vec4 base = AdjustSaturation(texture2D(BaseTexture, vTexCoord0.xy), BaseSaturation) * BaseIntensity;
    base *= (1.0 - clamp(bloom, 0.0, 1.0));
    gl_FragColor = vec4((base + bloom).rgb, 1.0);
}
