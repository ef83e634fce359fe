// Stand-in for the renderer (Graphics, Graphics.Shader): it keeps the camera and draws nothing.
namespace Velleza
{
    /// <summary>
    /// Renderer state: camera, render mode, shader and its user vector, stencil.
    /// </summary>
    public static class Graphics
    {
        public enum RenderMode
        {
            ThreeD,
            Transparent,
            StencilWrite,
            StencilCheck,
        }

        public enum TextureMode
        {
            LinearClamp,
        }

        /// <summary>Vertex layout a shader is built for.</summary>
        public class MeshFormat
        {
        }

        /// <summary>A GLSL ES program; with no GPU, Build compiles nothing.</summary>
        public class Shader
        {
            public void Build(string vertex, string fragment, MeshFormat format)
            {
            }
        }

        public static MeshFormat DefaultMeshFormat { get; } = new MeshFormat();

        public static Camera CurrentCamera { get; private set; }

        public static void SetCamera(Camera camera)
        {
            CurrentCamera = camera;
        }

        public static void SetRenderMode(RenderMode mode)
        {
        }

        public static void SetShader(Shader shader)
        {
        }

        public static void SetUserVec(float x, float y, float z, float w = 0)
        {
        }

        public static void PushRenderState()
        {
        }

        public static void PopRenderState()
        {
        }

        public static void ClearStencil(int value)
        {
        }

        /// <summary>
        /// Reports the GL_OES_standard_derivatives extension as present.
        /// </summary>
        public static bool EnableStandardDerivatives()
        {
            return true;
        }
    }
}
