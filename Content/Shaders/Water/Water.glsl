// Water: a bumped surface mixing reflection and refraction by a fresnel term.
param matWorldViewProj float4x4
param matWorld float4x4
param matWorldView float4x4
param matViewI float4x4
param fBumpHeight float
param vTextureScale float2
param vBumpSpeed float2
param fFresnelBias float
param fFresnelPower float
param fHDRMultiplier float
param vDeepColor float4
param vShallowColor float4
param vReflectionColor float4
param fReflectionAmount float
param fWaterAmount float
param fWaveAmp float
param fWaveFreq float
param fTime float
param FogNear float
param FogFar float
param tNormalMap texture
param t_reflection texture
param t_refraction texture
[vertex]
attribute vec4 inPosition; // Position 0
attribute vec4 inUV; // TextureCoordinate 0
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
varying vec4 vTexCoord2;

void main()
{
	vec4 p = vec4(inPosition.xyz, 1.0);
	gl_Position = p * matWorldViewProj;
	vec2 wave = vec2(sin(fTime * 1000.0 + inUV.y * fWaveFreq), cos(fTime * 1000.0 + inUV.x * fWaveFreq)) * fWaveAmp;
	vTexCoord0 = vec4(inUV.xy * vTextureScale + fTime * vBumpSpeed + wave, 0.0, 0.0);
	vTexCoord1 = gl_Position;
	vTexCoord2 = p * matWorld;
}
[pixel]
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
varying vec4 vTexCoord2;

void main()
{
	vec3 bump = texture2D(tNormalMap, vTexCoord0.xy).xzy * 2.0 - 1.0;
	vec3 n = normalize(vec3(bump.x * fBumpHeight, bump.y, bump.z * fBumpHeight));
	vec3 eye = normalize(vec3(matViewI[0].w, matViewI[1].w, matViewI[2].w) - vTexCoord2.xyz);
	float facing = max(dot(eye, n), 0.0);
	float fresnel = clamp(fFresnelBias + (1.0 - fFresnelBias) * pow(1.0 - facing, fFresnelPower), 0.0, 1.0);
	vec2 screen = vTexCoord1.xy / vTexCoord1.w * 0.5 + 0.5 + n.xz * 0.02;
	vec3 reflection = texture2D(t_reflection, screen).rgb * vReflectionColor.rgb * fReflectionAmount;
	vec3 water = mix(vDeepColor.rgb, vShallowColor.rgb, facing) * fWaterAmount;
	vec3 refraction = texture2D(t_refraction, screen).rgb + water;
	float fog = FogFar > FogNear ? clamp((length(vTexCoord2.xyz - vec3(matViewI[0].w, matViewI[1].w, matViewI[2].w)) - FogNear) / (FogFar - FogNear), 0.0, 1.0) : 0.0;
	gl_FragColor = vec4(mix(refraction, reflection, fresnel) * fHDRMultiplier, 1.0 - fog);
}
