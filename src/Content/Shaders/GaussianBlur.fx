// GLSL for the GLSL effect stand-in (see stubs/GlslEffect): a 15-tap Gaussian blur along
// BlurStep (one texel in the blur's direction), BlurAmount its deviation, for SpriteBatch.
#pixel
uniform sampler2D SourceTexture;
uniform vec2 BlurStep;
uniform float BlurAmount;
varying vec4 vTexCoord0;
void main()
{
    vec4 sum = vec4(0.0);
    float total = 0.0;
    for (int i = -7; i <= 7; i++)
    {
        float weight = exp(-float(i * i) / (2.0 * BlurAmount * BlurAmount));
        sum += texture2D(SourceTexture, vTexCoord0.xy + BlurStep * float(i)) * weight;
        total += weight;
    }
    gl_FragColor = sum / total;
}
