// GLSL for the GLSL effect stand-in (see stubs/GlslEffect): the monster's effect. A lit, textured
// model whose surfaces push out along their normals by TranslationAmount and spin by
// RotationAmount as it shatters; time fades it out over its two seconds.
#vertex
uniform mat4 WorldViewProjection;
uniform mat4 World;
uniform float TranslationAmount;
uniform float RotationAmount;
uniform vec4 posFixup;
attribute vec4 position0;
attribute vec3 normal0;
attribute vec2 texcoord0;
varying vec2 uv;
varying vec3 worldNormal;
varying vec3 worldPosition;
void main()
{
    float c = cos(RotationAmount);
    float s = sin(RotationAmount);
    vec3 pushed = position0.xyz + normal0 * TranslationAmount;
    vec4 position = vec4(c * pushed.x + s * pushed.z, pushed.y, c * pushed.z - s * pushed.x, 1.0);
    gl_Position = position * WorldViewProjection;
    worldPosition = (position * World).xyz;
    worldNormal = (vec4(normal0, 0.0) * World).xyz;
    uv = texcoord0;
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
uniform sampler2D modelTexture;
uniform float time;
uniform vec3 eyePosition;
uniform vec3 lightPosition;
uniform vec4 ambientColor;
uniform vec4 diffuseColor;
uniform vec4 specularColor;
uniform float specularPower;
varying vec2 uv;
varying vec3 worldNormal;
varying vec3 worldPosition;
void main()
{
    vec3 normal = normalize(worldNormal);
    vec3 toLight = normalize(lightPosition - worldPosition);
    vec3 toEye = normalize(eyePosition - worldPosition);
    float diffuse = max(dot(normal, toLight), 0.0);
    float specular = pow(max(dot(reflect(-toLight, normal), toEye), 0.0), specularPower);
    vec4 color = texture2D(modelTexture, uv) * (ambientColor + diffuse * diffuseColor) + specular * specularColor;
    gl_FragColor = vec4(color.rgb, 1.0 - time * 0.5);
}
