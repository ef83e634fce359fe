namespace Velleza
{
    /// <summary>
    /// This build's name and numbers. Build is compared with the version the server offers and is
    /// sent at login.
    /// </summary>
    public static class GameInfo
    {
        public static string Name { get { return "Okey"; } }
        public static string Version { get { return "1.0.0"; } }
        public static int Build { get { return 100; } }
    }
}
