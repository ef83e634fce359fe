namespace Velleza
{
    /// <summary>
    /// Values of Platform.ClientType, the store channel a build is made for.
    /// </summary>
    public static class ClientType
    {
        public const int Digimobiljet = 2;
    }
}
