/*
 * Builds 2D shader programs from a fixed vertex shader and a fragment template into which a
 * pixel-fetch body and optional helper functions are inserted. BuildCode rewrites shorthand names
 * such as Texture_Pixel and _Vec4 into GLSL before insertion, and Create compiles the result with
 * the default mesh format. Default multiplies the texture sample by the vertex colour.
 */
using System;
using System.Text.RegularExpressions;

namespace Velleza {
	public class Shader2D : Graphics.Shader {
		static string BuildCode(string code) {
			// Texture_Pixel(uv) is rewritten first, so the later plain replacement only reaches
			// uses without arguments; e.g. Texture_Pixel(p) becomes texture2D(Param_Texture,p).
			code = Regex.Replace(code, @"Texture_Pixel\(([^\)]+)\)", m => "texture2D(Param_Texture," + m.Groups[1].Value + ")");
			code = code
				.Replace("Texture_Pixel", "texture2D(Param_Texture, Vtx_UV)")
				.Replace("_Vec4", "vec4")
				.Replace("_Vec3", "vec3")
				.Replace("_Vec2", "vec2")
				.Replace("_Discard", "discard")
			;
			return code;
		}

		static public Shader2D Default = Create(@"return Texture_Pixel * Vtx_Color;");

		/// <summary>
		/// userCode becomes the body of a function returning vec4, so it must end with a return.
		/// </summary>
		static public Shader2D Create(string userCode, string functions = "") {
			var vertex = @"
            attribute vec3 Attr_Vtx_Pos;
            attribute vec4 Attr_Vtx_Color;
            attribute vec2 Attr_Vtx_UV;
            attribute float Attr_Vtx_User;

            varying vec3 Vtx_Pos;
            varying vec4 Vtx_Color;
            varying vec2 Vtx_UV;
            varying float Vtx_User;

            uniform mat4 Param_Projection;
            uniform mat4 Param_Model;

            void main() {
                Vtx_Pos = Attr_Vtx_Pos;
                Vtx_Color = Attr_Vtx_Color;
                Vtx_UV = Attr_Vtx_UV;
                Vtx_User = Attr_Vtx_User;
                gl_Position = Param_Projection * vec4(Attr_Vtx_Pos, 1);
            }
            ";

			string header = @"#ifdef GL_ES
                precision mediump float;
                #endif
";
			// GLSL requires the #extension line before other code, so it is prepended ahead of the
			// precision header.
			if (Graphics.EnableStandardDerivatives()) {
				header = "#extension GL_OES_standard_derivatives : enable\n" + header;
			}

			var fragment = header + @"
            varying vec3 Vtx_Pos;
            varying vec4 Vtx_Color;
            varying vec2 Vtx_UV;
            varying float Vtx_User;

            uniform sampler2D Param_Texture;
            uniform vec4 Param_UserVec;

            USER_FUNCTIONS

            vec4 main_fetch_pixel() {
                USER_CODE
            }

            void main() {
                vec4 pixel = main_fetch_pixel();
                gl_FragColor = pixel;
            }
            ";

			// Helper functions passed in the functions argument go before the user code that calls
			// them.
			fragment = fragment.Replace("USER_FUNCTIONS", BuildCode(functions)).Replace("USER_CODE", BuildCode(userCode));

			var shader = new Shader2D();
			shader.Build(vertex, fragment, Graphics.DefaultMeshFormat);
			return shader;
		}
	}
}
