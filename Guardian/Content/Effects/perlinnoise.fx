// Placeholder effect: the parameters PerlinNoiseShader sets for the nebula background.

float2 Origin;
float4 BaseColor;
float Time;

float4 VertexShaderFunction(float4 position : POSITION0) : POSITION0
{
    return position;
}

float4 PixelShaderFunction(float2 texCoord : TEXCOORD0) : COLOR0
{
    return BaseColor;
}

technique PerlinNoise
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
