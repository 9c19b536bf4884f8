// Placeholder effect: the parameters Planet sets on the water sphere seen from space.

float4x4 WorldViewProj;
float4x4 WorldMatrix;
float3 LightPosition;
float3 v3CameraPos;
float3 v3LightPos;
float fCameraHeight;
float fCameraHeight2;
float Alpha;

texture WaterBumpTexture;
float xWaveLength;
float xWaveHeight;
float xWindForce;
float xTime;

// Atmospheric scattering values (AtmosphereShaderParameters).
float3 v3InvWavelength;
float fInnerRadius;
float fInnerRadius2;
float fOuterRadius;
float fOuterRadius2;
float fKrESun;
float fKmESun;
float fKr4PI;
float fKm4PI;
float fScale;
float fScaleDepth;
float fScaleOverScaleDepth;
float g;
float g2;

float4 VertexShaderFunction(float4 position : POSITION0) : POSITION0
{
    return mul(position, WorldViewProj);
}

float4 PixelShaderFunction() : COLOR0
{
    return float4(0, 0, 1, Alpha);
}

technique WaterFromSpace
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
