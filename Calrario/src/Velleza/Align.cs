namespace Velleza.Util
{
    /// <summary>
    /// Text alignment codes: 0 is left or top, 1 centre or middle.
    /// </summary>
    public static class Align
    {
        public const int Left = 0;
        public const int Top = 0;
        public const int Middle = 1;
    }
}
