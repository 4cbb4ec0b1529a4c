// GLSL for the GLSL effect stand-in (see stubs/GlslEffect): ParticleVertex billboards. Each
// particle moves from its start by its velocity (slowing to EndVelocity) and by Gravity, grows
// from StartSize to EndSize and fades out over Duration, its random bytes picking size and colour.
#vertex
uniform mat4 View;
uniform mat4 Projection;
uniform float CurrentTime;
uniform float Duration;
uniform float DurationRandomness;
uniform vec3 Gravity;
uniform float EndVelocity;
uniform vec4 MinColor;
uniform vec4 MaxColor;
uniform vec2 StartSize;
uniform vec2 EndSize;
uniform vec4 posFixup;
attribute vec2 position0;
attribute vec3 position1;
attribute vec3 normal0;
attribute vec4 color0;
attribute float texcoord0;
varying vec2 uv;
varying vec4 color;
void main()
{
    float age = (CurrentTime - texcoord0) * (1.0 + color0.x * DurationRandomness);
    float normalizedAge = clamp(age / Duration, 0.0, 1.0);
    float startVelocity = length(normal0);
    float endVelocity = startVelocity * EndVelocity;
    float travelled = (startVelocity * normalizedAge + (endVelocity - startVelocity) * normalizedAge * normalizedAge / 2.0) * Duration;
    vec3 position = position1 + normal0 * (travelled / max(startVelocity, 0.0001)) + Gravity * age * normalizedAge;

    float size = mix(mix(StartSize.x, StartSize.y, color0.y), mix(EndSize.x, EndSize.y, color0.z), normalizedAge);
    gl_Position = vec4(position, 1.0) * View * Projection;
    gl_Position.xy += position0 * size * 0.5 * vec2(Projection[0][0], Projection[1][1]);

    color = mix(MinColor, MaxColor, color0.w);
    color.a *= normalizedAge * (1.0 - normalizedAge) * (1.0 - normalizedAge) * 6.7;
    uv = (position0 + 1.0) / 2.0;
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
uniform sampler2D Texture;
varying vec2 uv;
varying vec4 color;
void main()
{
    gl_FragColor = texture2D(Texture, uv) * color;
}
