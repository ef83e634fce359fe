/*
 * Static shortcuts that play sound effects through AudioManager; the stone sounds choose one of
 * several numbered variants at random.
 */
using System;

using Velleza;

namespace Taltetro {
  public class Audio {
    /// <summary>
    /// Shared by the stone helpers; Next(1, 4) yields 1, 2 or 3, so names such as pickstone2.mp3
    /// are built.
    /// </summary>
    public static Random _random = new Random();

    public static void StoneThrowFull () {
      AudioManager.PlayEffect("thrownstone-full" + _random.Next(1, 4) + ".mp3");
    }

    public static void StoneThrowEmpty()
    {
      AudioManager.PlayEffect("throwstone-empty" + _random.Next(1, 4) + ".mp3");
    }

    public static void StonePick ()
    {
      AudioManager.PlayEffect( "pickstone" + _random.Next( 1, 4 ) + ".mp3" );
    }
    public static void GameStart()
    {
      AudioManager.PlayEffect( "game_start.mp3" );
    }

    public static void OutOfTime()
    {
      AudioManager.PlayEffect( "outoftime.mp3" );
    }

    public static void Play( string sound )
    {
      AudioManager.PlayEffect( sound );
    }
  }
}
