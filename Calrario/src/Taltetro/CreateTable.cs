/*
 * Prepares and sends a create-table request. Init restores the last flags and bet share from user
 * preferences and reads the lobby's bet limits, and Accept sends the bet with a flag bit mask,
 * then saves the choices back. LobbyBetRound snaps a value to a multiple of the lobby minimum,
 * capped at the maximum.
 */
using System;

using Velleza;
using Calrario.Model;
using Calrario.Net;

namespace Taltetro
{
  public class CreateTable : Velleza.Group2D ,Velleza.IBindingContext
  {
    public Binding Flags = new Binding();
    public Binding Bet = new Binding();
    public Binding MinBet = new Binding();
    public Binding MaxBet = new Binding();
    public Velleza.ScrollBar SCROLLBAR;
    private string _lobbyId;

    public override void Init()
    {
      _lobbyId = GlobalModel.lobbyId;
      TableFlags.Init( UserPreferences.LastTableFlags );
      Flags.Value = typeof( TableFlags );
      var minBet = GlobalModel.lobbyParams.ToLong( "minBet" );
      MinBet.Value = minBet;
      var maxBet = GlobalModel.lobbyParams.ToLong( "maxBet" );
      MaxBet.Value = maxBet;
      // The bet starts at the saved share of the range, e.g. min 100, max 1000 and 0.5 give 550.
      Bet.Value = (long)( minBet + ( maxBet - minBet ) * UserPreferences.LastTablePercent );
    }

    public int GetFlags()
    {
      var flags = 0;
      if( TableFlags.Fast ) {
        flags |= TableFlags.FlagFast;
      }
      if( TableFlags.Versus ) {
        flags |= TableFlags.FlagVersus;
      }
      if( TableFlags.Revenge ) {
        flags |= TableFlags.FlagRevenge;
      }
      return flags;
    }

    public void Accept()
    {
      var flags = GetFlags();
      GameNetwork.sendCreateTable( _lobbyId, new Dynamic {
        { "bet", Bet.Value },
        { "fl", flags }
      } );
      UserPreferences.LastTableFlags = GetFlags();
      if( SCROLLBAR != null ) {
        UserPreferences.LastTablePercent = SCROLLBAR.Ratio;
      }
    }

    public static long LobbyBetRound( double v )
    {
      var min = GlobalModel.lobbyParams.ToLong( "minBet" );
      var max = GlobalModel.lobbyParams.ToLong( "maxBet" );
      // Adding half the minimum and then truncating rounds to the nearest multiple, e.g. v 640
      // with min 100 gives (640 + 50) / 100 * 100 = 600.
      var betRounded = (long)( v + min / 2 ) / min * min;
      return betRounded <= max ? betRounded : max;
    }
  }
}
