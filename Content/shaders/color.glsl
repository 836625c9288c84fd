// Debug lines (PrimitiveDrawer): position and colour, no lighting.
param worldViewProjMatrix float4x4
[vertex]
attribute vec4 inPosition; // Position 0
attribute vec4 inColor; // Color 0
varying vec4 vFrontColor;

void main()
{
	gl_Position = vec4(inPosition.xyz, 1.0) * worldViewProjMatrix;
	vFrontColor = inColor;
}
[pixel]
varying vec4 vFrontColor;

void main()
{
	gl_FragColor = vFrontColor;
}
