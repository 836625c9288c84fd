// Bloom, blur passes: the weighted taps that BloomComponent computes.
param SampleOffsets float2 15
param SampleWeights float 15
param Texture texture
[pixel]
varying vec4 vTexCoord0;

void main()
{
	vec4 c = vec4(0.0);
	for (int i = 0; i < 15; i++)
		c += texture2D(Texture, vTexCoord0.xy + SampleOffsets(i)) * SampleWeights(i);
	gl_FragColor = c;
}
