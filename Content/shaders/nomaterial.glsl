// Meshes without a material (CustomModel): vertex colour lit by the normal.
param WorldInverseTranspose float4x4
param WorldViewProjection float4x4
param World float4x4
param ViewInverse float4x4
param Bones float4x4 39
param View float4x4
param Projection float4x4
[vertex]
attribute vec4 inPosition; // Position 0
attribute vec4 inNormal; // Normal 0
attribute vec4 inColor; // Color 0
varying vec4 vFrontColor;

void main()
{
	gl_Position = vec4(inPosition.xyz, 1.0) * WorldViewProjection;
	vec3 n = (vec4(inNormal.xyz, 0.0) * WorldInverseTranspose).xyz;
	float light = length(n) > 0.0 ? 0.5 + 0.5 * max(dot(normalize(n), normalize(vec3(0.5, 1.0, 0.3))), 0.0) : 1.0;
	vFrontColor = vec4(inColor.rgb * light, inColor.a);
}
[pixel]
varying vec4 vFrontColor;

void main()
{
	gl_FragColor = vFrontColor;
}
