// Placeholder effect: the parameters Planet sets on the ground sphere seen from space.

float4x4 WorldViewProj;
float4x4 WorldMatrix;
float3 LightPosition;
float3 v3CameraPos;
float3 v3LightPos;
float fCameraHeight;
float fCameraHeight2;
float Alpha;

texture GrassTexture;
texture RockTexture;
texture SandTexture;
texture SnowTexture;
texture Slopemap;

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
    return float4(1, 1, 1, Alpha);
}

technique GroundFromSpace
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
