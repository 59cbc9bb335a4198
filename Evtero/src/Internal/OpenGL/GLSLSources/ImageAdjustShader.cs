
namespace Evtero.Internal.OpenGL.GLSLSources
{
    /// <summary>
    /// Provides a post processing shader
    /// </summary>
    public static class ImageAdjustShader
    {
        /// <summary>
        /// The pixel (fragment) shader
        /// </summary>
        public static string FragmentShader =
        @"
        #ifdef TEXTURING
        varying highp vec2 outCoord;
        uniform sampler2D us_0;
        #endif

        #ifdef COLORING
        varying lowp vec4 outColor;
        #endif

        #ifdef BRIGHTNESS
        uniform lowp vec3 br;
        #endif

        #ifdef CONTRAST
        uniform lowp float ctr;
        uniform lowp vec3 middle;
        #endif

        #ifdef SATURATION
        uniform lowp vec3 yconv;
        uniform lowp float sat;
        #endif

        #ifdef HUE
        uniform lowp mat3 hue;
        #endif

        void main(void) 
        {
            #if defined TEXTURING        
                #if defined ALPHATEXTURE
                    lowp float alpha = texture2D(us_0, outCoord).a;
                    #if defined PREMULTALPHA
                        lowp vec4 color = vec4(alpha, alpha, alpha, alpha);
                    #else
                        lowp vec4 color = vec4(1.0, 1.0, 1.0, alpha);
                    #endif
                #else
                    lowp vec4 color = texture2D(us_0, outCoord);
                #endif
            #else
                #if defined COLORING
                    lowp vec4 color = outColor;
                #endif
            #endif

            #if defined BRIGHTNESS
                #if defined PREMULTALPHA
                    gl_FragColor = vec4(color.rgb + br * color.a, color.a);
                #else
                    gl_FragColor = vec4(color.rgb + br, color.a);
                #endif
            #endif

            #if defined CONTRAST
                gl_FragColor = vec4( color.rgb * ctr + middle, color.a);
            #endif

            #if defined SATURATION
                lowp float luma = dot(yconv, color.rgb);
                gl_FragColor = vec4(sat * color.rgb + luma, color.a);
            #endif

            #if defined HUE
                lowp vec3 hueRgb = hue * color.rgb;
                gl_FragColor = vec4(hueRgb, color.a);
            #endif
        }";
    }
}
