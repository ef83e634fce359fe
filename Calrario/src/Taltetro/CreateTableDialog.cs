/*
 * Dialog for creating a table. Init restores the saved flags, publishes the lobby's minimum and
 * maximum bets and, after a timer delay, moves the slider to the saved share but never below 0.5.
 * Each behaviour update recomputes Bet from the slider through CreateTable.LobbyBetRound. Accept
 * opens the buy-chips dialog when the bet exceeds the player's money. Otherwise it shows loading,
 * sends the request with the flag mask and stores the flags and slider position for next time.
 */
using System;
using System.Linq;

using Velleza;
using Calrario.Model;
using Calrario.Net;



namespace Taltetro {
  public class CreateTableDialog : Velleza.Group2D ,Velleza.IBindingContext
  {
    public static Binding Preferences = new Binding( typeof( UserPreferences ) );
    public Binding Flags = new Binding( typeof( TableFlags ) );
    public Binding Bet = new Binding();
    public Binding LobbyMin = new Binding();
    public Binding LobbyRange = new Binding();
    public Velleza.ScrollBar SCROLLBAR;

    public override void Init()
    {
      base.Init();
      TableFlags.Init( UserPreferences.LastTableFlags );
      Flags.Value = typeof( TableFlags );
      LobbyMin.Value = GlobalModel.lobbyParams.ToLong( "minBet" );
      // LobbyRange holds the lobby's maximum bet, not the width of the range; the bet formula
      // subtracts LobbyMin itself.
      LobbyRange.Value = GlobalModel.lobbyParams.ToLong( "maxBet" );
      Timer.delay( () => {
        if( SCROLLBAR != null ) {
          SCROLLBAR.Ratio = Math.Max( UserPreferences.LastTablePercent, 0.5f );
        }
      }, 1 );
    }

    public override void UpdateBehaviours( float time, bool isParentVisible )
    {
      base.UpdateBehaviours( time, isParentVisible );
      // The bet follows the slider from the lobby's minimum to its maximum, in steps of the
      // minimum, e.g. min 100, max 1000, 0.5 gives 600.
      if( SCROLLBAR != null ) {
        Bet.Value = CreateTable.LobbyBetRound( (long)LobbyMin.Value + ( (long)LobbyRange.Value - (long)LobbyMin.Value ) * SCROLLBAR.Ratio );
      }
    }

    /// <summary>
    /// Builds the same mask as CreateTable.GetFlags, e.g. Fast and Revenge give 4 | 1 = 5.
    /// </summary>
    public int getFlags()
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
      // The money check comes before anything is sent. A bet above the balance adds the buy dialog
      // on top and leaves this one open.
      if( (long)Bet.Value > GlobalModel.myMoney ) {
        Stage2D.I.AddChild( XmlLoader.loadFromAsset( "layout/dialog/buy.chips.xml" ) );
        return;
      }
      Animation = "ShowLoading";
      var flags = getFlags();
      GameNetwork.sendCreateTable( GlobalModel.lobbyId, new Dynamic {
        { "bet", Bet.Value },
        { "fl", flags }
      } );
      UserPreferences.LastTableFlags = getFlags();
      if( SCROLLBAR != null ) {
        UserPreferences.LastTablePercent = SCROLLBAR.Ratio;
      }
    }
  }
}
