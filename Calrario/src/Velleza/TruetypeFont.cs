namespace Velleza
{
    /// <summary>
    /// Font drawn from a TrueType face. No TrueType file ships with this project, so getTTF finds
    /// no face and gives null, as it does for any missing font.
    /// </summary>
    public class TruetypeFont : Font
    {
        public static Font getTTF(string face, float size, int blur = 0)
        {
            return null;
        }
    }
}
