// Draws _MainTex into the small square frame; _ViewportSizeOverride is that frame's size in pixels.
Shader "RetroScreen"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "white" {}
        _PixelFactor ("Pixel Factor", Float) = 1
        _ViewportSizeOverride ("Viewport Size Override", Vector) = (0, 0, 0, 0)
    }
    SubShader
    {
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"
            sampler2D _MainTex;
            float4 _ViewportSizeOverride;
            fixed4 frag (v2f_img i) : SV_Target
            {
                float2 cell = max(_ViewportSizeOverride.xy, 1);
                return tex2D(_MainTex, (floor(i.uv * cell) + 0.5) / cell);
            }
            ENDCG
        }
    }
}
