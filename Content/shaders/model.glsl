// Models (StandardModel): the techniques and parameters it sets. The shading techniques light the
// diffuse colour by the ambient and the two main lights; the shadow techniques write the depth,
// techShadow seen from the shadow map's light (g_mLightProjectionView), ShadowWhite from the view.
// A vertex with a blend weight is skinned by Bones, which are already in world space.
technique ShadingModel
technique ShadingModelVertex
technique techShadow
technique ShadowWhite
param World float4x4
param View float4x4
param Projection float4x4
param WorldInverseTranspose float4x4
param WorldViewProjection float4x4
param ViewInverse float4x4
param Bones float4x4 39
param ClipPlane float4
param AmbientLightColor float4
param LightColor1 float4
param LightDirection1 float3
param LightColor2 float4
param LightDirection2 float3
param MaterialAmbientColor float3
param MaterialDiffuseColor float3
param Alpha float
param SelfIllum bool
param FogBase float
param FogNear float
param FogFar float
param t_diff texture
param t_lightmap texture
param g_mLightProjectionView float4x4
param t_sm0 texture
[vertex]
attribute vec4 inPosition; // Position 0
attribute vec4 inNormal; // Normal 0
attribute vec4 inIndices; // BlendIndices 0
attribute vec4 inWeights; // BlendWeight 0
varying vec4 vFrontColor;

void main()
{
	vec4 p = vec4(inPosition.xyz, 1.0);
	vec3 n;
	if (inWeights.x > 0.0)
	{
		mat4 skin = Bones(int(inIndices.x));
		p = p * skin;
		gl_Position = p * View * Projection;
		n = (vec4(inNormal.xyz, 0.0) * skin).xyz;
	}
	else
	{
		gl_Position = p * WorldViewProjection;
		p = p * World;
		n = (vec4(inNormal.xyz, 0.0) * WorldInverseTranspose).xyz;
	}
#ifdef techShadow
	gl_Position = p * g_mLightProjectionView;
#endif
#if defined(techShadow) || defined(ShadowWhite)
	vFrontColor = vec4(gl_Position.z / gl_Position.w);
#else
	n = length(n) > 0.0 ? normalize(n) : n;
	vec3 light = AmbientLightColor.rgb + LightColor1.rgb * clamp(dot(n, -LightDirection1), 0.0, 1.0)
		+ LightColor2.rgb * clamp(dot(n, -LightDirection2), 0.0, 1.0);
	vFrontColor = vec4(SelfIllum > 0.0 ? MaterialDiffuseColor : MaterialDiffuseColor * light, Alpha);
#endif
}
[pixel]
varying vec4 vFrontColor;

void main()
{
	gl_FragColor = vFrontColor;
}
