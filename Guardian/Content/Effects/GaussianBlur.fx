// Placeholder effect: the parameters BlurFilter sets for one pass of its separable blur.

float SampleWeights[15];
float2 SampleOffsets[15];

sampler TextureSampler : register(s0);

float4 PixelShaderFunction(float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(TextureSampler, texCoord + SampleOffsets[0]) * SampleWeights[0];
}

technique GaussianBlur
{
    pass Pass1
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
