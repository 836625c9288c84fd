// GPU particles (ParticleSystem): each quad corner moves from its start by its age.
param View float4x4
param Projection float4x4
param ViewportScale float2
param CurrentTime float
param Duration float
param Gravity float3
param StartSize float
param EndSize float
param Spiral float2
param Texture texture
[vertex]
attribute vec4 inCorner; // Position 0
attribute vec4 inPosition; // Position 1
attribute vec4 inVelocity; // Normal 0
attribute vec4 inRandom; // Color 0
attribute vec4 inTime; // TextureCoordinate 0
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	float age = CurrentTime - inTime.x;
	float life = clamp(age / Duration, 0.0, 1.0);
	float angle = Spiral.x * age + inRandom.x * 6.2832;
	vec3 position = inPosition.xyz + inVelocity.xyz * age + 0.5 * Gravity * age * age;
	position.xz += vec2(cos(angle), sin(angle)) * Spiral.y;
	gl_Position = vec4(position, 1.0) * View * Projection;
	gl_Position.xy += inCorner.xy * mix(StartSize, EndSize, life) * Projection[1][1] * ViewportScale;
	vFrontColor = vec4(1.0, 1.0, 1.0, life * (1.0 - life) * 4.0);
	vTexCoord0 = vec4((inCorner.xy + 1.0) * 0.5, 0.0, 0.0);
}
[pixel]
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
}
