// Bloom, last pass: the blurred bloom (slot 0) over the scene (BaseTexture, slot 1).
param BloomIntensity float
param BaseIntensity float
param BloomSaturation float
param BaseSaturation float
param GammaCorrection float
param Texture texture
param BaseTexture texture
[pixel]
varying vec4 vTexCoord0;

vec4 AdjustSaturation(vec4 color, float saturation)
{
	float grey = dot(color.rgb, vec3(0.3, 0.59, 0.11));
	return mix(vec4(grey), color, saturation);
}

void main()
{
	vec4 bloom = AdjustSaturation(texture2D(Texture, vTexCoord0.xy), BloomSaturation) * BloomIntensity;
	vec4 base = AdjustSaturation(texture2D(BaseTexture, vTexCoord0.xy), BaseSaturation) * BaseIntensity;
	base *= 1.0 - clamp(bloom, 0.0, 1.0);
	gl_FragColor = pow(clamp(base + bloom, 0.0, 1.0), vec4(1.0 / GammaCorrection));
}
