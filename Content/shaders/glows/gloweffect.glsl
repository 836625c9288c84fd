// Glow (GlowPoint): its camera-facing quad, textured.
param World float4x4
param View float4x4
param Projection float4x4
param t_diff texture
param t_depth texture
[vertex]
attribute vec4 inPosition; // Position 0
attribute vec4 inUV; // TextureCoordinate 0
varying vec4 vTexCoord0;

void main()
{
	gl_Position = vec4(inPosition.xyz, 1.0) * World * View * Projection;
	vTexCoord0 = inUV;
}
[pixel]
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(t_diff, vTexCoord0.xy);
}
