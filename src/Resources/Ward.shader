// Flat colour for the case, the vial, the walkers and the spill; _Kind tells the part kinds apart.
Shader "Ward"
{
    Properties
    {
        _Color ("Color", Color) = (1, 1, 1, 1)
        _Kind ("Kind", Float) = 0
    }
    SubShader
    {
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"
            fixed4 _Color;
            float _Kind;
            fixed4 frag (v2f_img i) : SV_Target { return _Color; }
            ENDCG
        }
    }
}
