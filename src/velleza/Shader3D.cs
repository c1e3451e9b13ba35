using OpenTK.Graphics.ES30;

namespace velleza
{
    public class Shader3D : velleza.GPUShader
    {
        private int UniCameraMatrix;
        private int UniModelMatrix;
        public Shader3D(bool hasColor, bool hasNormals, bool hasColorUniform, bool hasTexture, bool repeat, bool light = false)
        {
			string def =
                (hasColor ? "#define ATTR_HAS_COLOR 1\n" : "") +
                (hasNormals ? "#define ATTR_HAS_NORMAL 1\n" : "") +
                (hasColorUniform ? "#define UNI_HAS_COLOR 1\n" : "") +
                (hasTexture ? "#define HAS_TEXTURE 1\n" : "") +
                (repeat ? "#define REPEAT 1\n" : "") +
				(light ? "#define LIGHT 1\n" : "");
				
            Compile

                (
            def + @"

            attribute vec3 pos;
            attribute vec2 uv;
            attribute vec3 normal;
            attribute vec4 color;

            varying lowp vec4 vcolor;
            uniform mat4 projection;
            uniform mat4 model;
            uniform vec4 ucolor;
            uniform mat4 camera;
            varying lowp vec2 vuv;
            varying mediump vec3 vpos;
            varying mediump vec3 mpos;

            void main()
            {
                mpos = vec3(model * vec4(pos, 1.0));
                vpos = vec3(camera * vec4(mpos, 1.0));
                #if defined(ATTR_HAS_COLOR)
                vcolor = vec4(color.w, color.z, color.y, color.x);
                #elif defined(UNI_HAS_COLOR)
                vcolor = ucolor;
                #else
                vcolor = vec4(1.0, 1.0, 1.0, 1.0);
                #endif
                #if defined(HAS_TEXTURE)
                vuv = uv;
                #endif
                gl_Position = projection * vec4(vpos, 1.0);
            }
            "
                , def + @"

            #ifdef GL_ES
            precision mediump float;
            #endif
            varying lowp vec4 vcolor;
            varying lowp vec2 vuv;
            varying mediump vec3 vpos;
            varying mediump vec3 mpos;
            varying lowp float dist;

            uniform sampler2D texture;
            uniform vec2 repeat;
            uniform vec3 lightPosition;
            uniform vec4 lightColor;
            uniform float lightRadius;

            void main() {
                #ifdef HAS_TEXTURE
                    #ifdef REPEAT
                        vec4 pixel = texture2D(texture, vuv * repeat);
                    #else
                        vec4 pixel = texture2D(texture, vuv);
                    #endif

                    #ifdef ATTR_HAS_COLOR
                    pixel = pixel * vcolor;
                    #endif
                #else
                    vec4 pixel = vcolor;
                #endif

                #ifdef LIGHT
                float intensity = clamp(length(lightPosition - mpos)/lightRadius, 0.0, 1.0);
                pixel = mix(pixel, lightColor , intensity);
                #endif

                gl_FragColor = pixel;
            }
            "


            );

        }
    }
}
