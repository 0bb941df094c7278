// Pass 0 draws the square _MainTex to the screen letterboxed by _Aspect (width / height);
// pass 1 mixes _Caption over _MainTex by _Reveal (0 shows the caption, 1 the scene).
Shader "Screen"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "black" {}
        _Caption ("Caption", 2D) = "black" {}
        _Reveal ("Reveal", Float) = 1
        _Aspect ("Aspect", Float) = 1
    }
    SubShader
    {
        CGINCLUDE
        #include "UnityCG.cginc"
        sampler2D _MainTex, _Caption;
        float _Reveal, _Aspect;
        ENDCG
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            fixed4 frag (v2f_img i) : SV_Target
            {
                float2 uv = (i.uv - 0.5) * float2(max(_Aspect, 1), max(1 / _Aspect, 1)) + 0.5;
                return any(uv < 0 || uv > 1) ? fixed4(0, 0, 0, 1) : tex2D(_MainTex, uv);
            }
            ENDCG
        }
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            fixed4 frag (v2f_img i) : SV_Target
            {
                return lerp(tex2D(_Caption, i.uv), tex2D(_MainTex, i.uv), _Reveal);
            }
            ENDCG
        }
    }
}
