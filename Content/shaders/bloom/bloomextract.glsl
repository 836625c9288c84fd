// Bloom, first pass (drawn through a SpriteBatch): keeps what is brighter than BloomThreshold.
param BloomThreshold float
param Texture texture
[pixel]
varying vec4 vTexCoord0;

void main()
{
	vec4 c = texture2D(Texture, vTexCoord0.xy);
	gl_FragColor = clamp((c - BloomThreshold) / (1.0 - BloomThreshold), 0.0, 1.0);
}
