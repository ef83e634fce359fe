/*
 * Holds the table options as static booleans shared across the app. Init unpacks a bit mask into
 * them, e.g. 6 sets Versus and Fast but not Revenge.
 */
using Velleza;

namespace Taltetro {
  public class TableFlags {
    public const int FlagRevenge = 1;
    public const int FlagVersus = 2;
    public const int FlagFast = 4;

    public static void Init( int flags )
    {
      Revenge = ( flags & FlagRevenge ) != 0;
      Versus = ( flags & FlagVersus ) != 0;
      Fast = ( flags & FlagFast ) != 0;
    }

    public static bool Fast {
      get;
      set;
    }

    public static bool Versus {
      get;
      set;
    }

    public static bool Revenge {
      get;
      set;
    }
  }
}
