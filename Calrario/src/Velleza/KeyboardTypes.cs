/*
 * Options for the on-screen keyboard layout and its return key label.
 */
namespace Velleza
{
    public enum KeyboardType
    {
        Normal = 0,
        Numeric = 1,
        Email = 2,
        Url = 3,
    }

    public enum ReturnKeyType
    {
        Done = 0,
        Next = 1,
        Continue = 2,
        Send = 3,
        Search = 4,
    }
}
