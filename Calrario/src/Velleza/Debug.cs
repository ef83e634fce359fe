namespace Velleza
{
    /// <summary>
    /// Debug helpers; the game only names this class in a using alias and calls nothing in it.
    /// </summary>
    public static class Debug
    {
    }
}
