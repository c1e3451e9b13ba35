/*
 * Builds 2D sprite shaders by pairing a fixed vertex shader, which passes color, UV and raw
 * position through, with a fragment template into which caller code is spliced. Caller code must
 * define mainImage taking the sampler and can read vColor, vUv, vPos and userVec4.
 */
using System;
using OpenTK.Graphics.ES30;

namespace velleza
{
	public class Shader2D : GPUShader
	{
		public Shader2D(string vertex, string fragment)
		{
            Compile(vertex, fragment);
        }

        public static Shader2D Create(string code)
		{
			string vertexAttrs = @"attribute vec4 pos;
            attribute vec2 uv;
            attribute vec4 color;
            //attribute vec3 m1;
            //attribute vec3 m2;

            uniform mat4 projection;
            varying vec4 vColor;
            varying vec2 vUv;
            varying vec4 vPos;

            void main()
            {
                vColor = color;
                vUv = uv;
                vPos = pos;
                gl_Position = projection * vec4(pos.xyz, 1.0);
            }
            ";

			string fragmentCode = @"#ifdef GL_ES
            precision mediump float;
            #endif
            varying vec4 vColor;
            varying vec2 vUv;
            varying vec4 vPos;
            uniform sampler2D texture;

            uniform lowp vec4 userVec4;

            __CODE__

            void main()
            {
                mainImage(texture);
            }
            ";

			// Plain text substitution of the __CODE__ marker; the constructor compiles the result.
			return new Shader2D(vertexAttrs, fragmentCode.Replace("__CODE__", code));
		}
	}
}
