/*
 * Game-specific handler for updates from the network and social layers. Each override turns a
 * server update into binding dispatches by tag, notifications, scene changes or calls on the
 * current TableScene, and table actions reach the scene only while it is a TableScene. Level-up
 * rewards are held back: refreshPlayer adds each level-up gift to a pending total and lowers the
 * shown money and level, while ClaimLevelUpBonus later adds them back and clears the total.
 */
using System;
using System.Collections.Generic;

using Calrario;
using Calrario.Model;
using Calrario.Net;
using Calrario.Module;

using Velleza;
using Taltetro.model;

namespace Taltetro
{
    using Table;

    public class TaltetroController : CalrarioController
    {
        public const string TagLobbyList = "LobbyList";
        public const string TagTableList = "TableList";
        public const string TagTableInviteList = "TableInviteList";
        public const string TagME = "ME";
        public const string TagChatUpdate = "ChatUpdate";
        private static bool _fbFriendListOk = false;
        public static bool IsNewPlayer = false;

        /// <summary>
        /// These hold the unclaimed level-up gift money and the number of level-ups behind it.
        /// refreshPlayer raises both, and ClaimLevelUpBonus spends them and resets both to zero.
        /// </summary>
        long _levelUpMoney;
        int _levelUpCounter;

        public override void refreshFriendList ()
        {
            Velleza.Binding.DispatchByTag( "FriendListModule:FriendList", GlobalModel.socialModel.SortedFriends );
        }

        /// <summary>
        /// Shows the friend notification and re-sends the sorted friend list. The chat badge is
        /// updated only when the changed properties include an unread count.
        /// </summary>
        public override void refreshFriend ( object friend, Dynamic changedProperties )
        {
            Notification.Singleton.ShowFriend( changedProperties, friend );
            Velleza.Binding.DispatchByTag( "FriendListModule:FriendList", GlobalModel.socialModel.SortedFriends );

            if( changedProperties[ "unreadcount" ] != null ) {
                Velleza.Binding.DispatchByTag( "ChatModule:Chat", new Dynamic() {
          { "PlayerId", (friend as FriendModel).PlayerId },
          { "UnreadCount", (friend as FriendModel).UnreadCount },
        } );
            }
        }

        /// <summary>
        /// newAdminMsg refreshes the unread support-message count. A custom event shows its message
        /// as an information notice, but only when a message is present.
        /// </summary>
        public override void handleCustomEvent ( string type, Dynamic message )
        {
            if( type == "newAdminMsg" )
            {
                UpdateUnreadMessages();
            }

            if( type == "custom" && message != null ) {
                Notification.Singleton.ShowInformation( message );
            }
        }

        /// <summary>
        /// Fetches the own player's message holder with the sm key, stores its unread count
        /// globally and re-sends the friend list so the count appears. Being async void, it runs on
        /// without the caller waiting.
        /// </summary>
        async void UpdateUnreadMessages ()
        {
            FriendModel messageHolder = await Api.Message<FriendModel>( GlobalModel.myId, "sm" );
            GlobalModel.UnreadContactMessageCount = messageHolder.UnreadCount;
            Velleza.Binding.DispatchByTag( "FriendListModule:FriendList", GlobalModel.socialModel.SortedFriends );
        }

        /// <summary>
        /// Does nothing while no gift money is pending. Otherwise it writes the pending money and
        /// levels back onto ME, e.g. shown money 2000 with 1000 pending becomes 3000, then resets
        /// both counters, plays the coin animation from the old amount and re-dispatches ME.
        /// </summary>
        public void ClaimLevelUpBonus ()
        {
            if( _levelUpMoney <= 0 ) {
                return;
            }

            var beforeMoney = GlobalModel.myMoney;
            GlobalModel.ME[ "money" ] = beforeMoney + _levelUpMoney;
            GlobalModel.ME[ "level" ] = GlobalModel.myLevelId + _levelUpCounter;

            _levelUpMoney = _levelUpCounter = 0;

            Coins.Update( GlobalModel.myMoney, beforeMoney, "LevelUp", 0 );

            Velleza.Binding.DispatchByTag( TagME, GlobalModel.ME );
        }

        /// <summary>
        /// On a successful login, this refreshes unread messages after a delay, triggers the level
        /// bar animation, sets up rating prompts only when both RFDS and RSDS are present and
        /// records the last-played list.
        /// </summary>
        public override void processEvent ( string type, Dynamic args )
        {
            if( type == "LoginSuccess" ) {
                Velleza.Timer.delay( UpdateUnreadMessages, 100 );
                Velleza.Stage2D.I.Animation = "LevelBar:UpdateLevel";
                if( args.ContainsKey( "RFDS" ) && args.ContainsKey( "RSDS" ) ) {
                    Rate.Singleton.Setup( args.ToInt( "RFDS" ), args.ToInt( "RSDS" ), 7, GlobalModel.myId, GlobalModel.isNewPlayer );
                }

                GlobalModel.socialModel.setLastPlayed();
            }
        }

        public void MakeGosterge ( int seat )
        {
            // The gösterge is logged, played and followed by a full refresh only while a table
            // scene is current.
            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts != null ) {
                // Your own seat logs without a name as GostergeSelf; others log as GostergeThem.
                var playerName = seat == GlobalModel.tableModel.mySeat ? null : GlobalModel.tableModel.seats[ seat ].ToString( "name" );
                var type = playerName == null ? GameLog.GostergeSelf : GameLog.GostergeThem;
                ts.GameLog( type, playerName );
                ts.GostergeAction( seat );
                ts.Refresh( true );
            }
        }

        /// <summary>
        /// Runs the base handling first and then redraws the seats if a table scene is current.
        /// </summary>
        public override void refreshBlockedList ()
        {
            base.refreshBlockedList();
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.RefreshSeats();
        }

        /// <summary>
        /// Closes the connection dialog, marks the scene as loaded and publishes the lobby list.
        /// </summary>
        public override void refreshLobbyList ()
        {
            Dialog.Close<Connection>();
            Velleza.Scene2D.currentScene.Animation = "Scene:Loaded";
            Velleza.Binding.DispatchByTag( "LobbyListModule:LobbyList", GlobalModel.lobbyList );
        }

        public override void RefreshBlockedFriendList ()
        {
            Velleza.Binding.DispatchByTag( BlockedFriendListModule.BlockedFriendListTag, GlobalModel.socialModel.BlockedFriends );
        }

        public override void refreshLastPlayedList ()
        {
            Velleza.Binding.DispatchByTag( "LastPlayedListModule:LastPlayed", GlobalModel.socialModel.lastPlayed );
        }

        public override void refreshTableList ()
        {
            base.refreshTableList();

            // A table list always ends on the lobby scene, switching to it if needed. Back from a
            // table, the player may be asked to rate the game.
            if( !( Velleza.Scene2D.currentScene is LobbyScene ) ) {
                bool fromTable = Velleza.Scene2D.currentScene is Table.TableScene;
                Velleza.Scene2D.GotoByLayout( "layout/lobby.scene.xml" );
                if( fromTable && Rate.Singleton.Check() ) {
                    Velleza.Stage2D.I.AddChild( XmlLoader.loadFromAsset( "layout/settings/rate.xml" ) );
                }
            }

            // After any scene switch, publishes the sorted table list and the requested lobby. It
            // then tells friends that the player is in this lobby.
            Velleza.Binding.DispatchByTag( TagTableList, GlobalModel.sortedTableList );

            Velleza.Binding.DispatchByTag( "LobbyListModule:Lobby", GlobalModel.RequestedLobby );
            SocialNetwork.sendPropertyUpdateForFriends( new Dynamic {
        {
          "loc", GlobalModel.lobbyId
        }
      } );
        }

        /// <summary>
        /// Sorts the given list before dispatch. The add, update and remove handlers below ignore
        /// their argument and re-sort the whole global table list.
        /// </summary>
        public override void refreshPollingTableList ( List <object> list )
        {
            Velleza.Binding.DispatchByTag( TagTableList, GlobalModel.SortTableList( list ) );
        }

        public override void addNewTableToTableList ( Dynamic table )
        {
            refreshPollingTableList( GlobalModel.tableList );
        }

        public override void updateTableInTableList ( Dynamic table )
        {
            refreshPollingTableList( GlobalModel.tableList );
        }

        public override void removeTableFromTableList ( int id )
        {
            refreshPollingTableList( GlobalModel.tableList );
        }

        /// <summary>
        /// Opens the preview dialog, or raises it when already open, and then sends its seats list.
        /// </summary>
        public override void refreshPreview ( Dynamic preview )
        {
            Dialog.Show<ListModule>( "layout/lobby/preview.xml" );
            Velleza.Binding.DispatchByTag( "Preview", preview.ToList<object>( "seats" ) );
        }

        /// <summary>
        /// Guest arrivals and departures only refresh the scene and log the guest's name while a
        /// table scene is current.
        /// </summary>
        public override void guestEntered ( int playerId, Dynamic guest )
        {
            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts != null ) {
                ts.Refresh( true );
                ts.GameLog( GameLog.PlayerJoined, guest[ "name" ].ToString() );
            }
        }

        public override void guestLeft ( int playerId, Dynamic guest )
        {
            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts != null ) {
                ts.Refresh( true );
                ts.GameLog( GameLog.PlayerLeft, guest[ "name" ].ToString() );
            }
        }

        public override void sitDown ( int seatPos, int playerId, Dynamic seat )
        {
            // Base seating runs before the scene is refreshed and the player's name is logged.
            base.sitDown( seatPos, playerId, seat );

            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts != null ) {
                ts.Refresh( true );
                ts.GameLog( GameLog.PlayerJoined, seat[ "name" ].ToString() );
            }
        }

        public override void standup ( int seatPos, int playerId, string reason, Dynamic seat )
        {
            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts != null ) {
                ts.Refresh( true );
                // The nick is null when the seat or its name is missing.
                var nick = seat != null && seat[ "name" ] != null ? seat[ "name" ].ToString() : null;
                // A player leaving because of too little money gets the puff animation instead of
                // a log line.
                if( reason == "lessmoney" ) {
                    ts.PuffSeat( seatPos, playerId, seat );
                    return;
                }
                ts.GameLog( GameLog.PlayerLeft, nick );
            }
        }

        /// <summary>
        /// Enters the table scene when it is not current and sets the network's DelayFrameCount to
        /// 4; otherwise it refreshes the scene. It then closes the connection dialog and reports
        /// the location as lobby and table id joined by a slash, e.g. "3/17".
        /// </summary>
        public override void refreshTable ()
        {
            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts == null ) {
                Velleza.Scene2D.Goto<Table.TableScene>( "layout/table.scene.xml" );
                GameNetwork.I.DelayFrameCount = 4;
            }
            else {
                ts.Refresh( true );
            }
            Dialog.Close<Connection>();
            SocialNetwork.sendPropertyUpdateForFriends( new Dynamic {
        {
          "loc", GlobalModel.lobbyId + "/" + GlobalModel.tableModel.id.ToString()
        }
      } );
        }

        public override void networkDisconnected ( bool isKilled )
        {
            // Disconnects that this client caused itself are ignored. Others open the connection
            // dialog with a killed or dropped error and empty the lobby list.
            if( !GameNetwork.I.selfKilled ) {
                Connection.Open( isKilled ? LoginError.NetworkKilled : LoginError.GameserverDc );
                Velleza.Binding.DispatchByTag( "LobbyListModule:LobbyList", new List<object>() );
            }
        }

        public override void receiveEvent ( List<object> events, long startTime )
        {
            // The returned task is discarded, so event setup runs without being awaited.
            _ = EventModel.Setup( events, startTime );
        }

        public override void receiveBonusList ( List<object> bonusList, int index )
        {
            ClaimableBonusModel.BonusIndex = index;
            // The amount is the list entry at the given index read as a long, so the index has to
            // lie within bonusList.
            ClaimableBonusModel.Setup( bonusList, bonusList[index].ToLong(), 0 );
        }

        public override void receiveTableInvite ( object source )
        {
            Notification.Singleton.ShowInvite( source );
        }

        public override void showAvailablePlayers ( List<object> list )
        {
            // The invite module converts the raw list before it is dispatched.
            Velleza.Binding.DispatchByTag( TagTableInviteList, TableInviteModule.Refresh( list ) );
        }

        public override void onError ( int type, string message )
        {
            // The error text is sent as both Data and Nick.
            Notification.Singleton.ShowError( new Dynamic {
        { "Data", message },
        { "Nick", message },
        { "Type", type },
      } );
        }

        public override void refreshPlayer ( Dynamic player, string reason, Dynamic oldPlayer = null )
        {
            // Only an update for the own player touches money, purchases and level state. Seats on
            // a table scene are redrawn for any player.
            if( player.ToInt( "id" ) == GlobalModel.myId ) {
                BuyModule.Initialize();
                var money = player.ToLong( "money" );
                // Money counts as changed only when it differs from the old amount plus pending
                // gifts, e.g. old 2000, pending 1000 and new 3000 raise no flag.
                if( Velleza.Scene2D.currentScene is LobbyScene && player.ContainsKey( "money" ) && money != oldPlayer.ToLong( "money" ) + _levelUpMoney ) {
                    Velleza.Binding.DispatchByTag( "LobbyListModule:MoneyUpdate", true );
                }

                switch( reason ) {
                    case "purchase":
                        OfferModule.Refresh( true );
                        // A drop in money after a purchase skips closing the buy dialog and the
                        // coin animation.
                        if( money - oldPlayer.ToLong( "money" ) < 0 ) {
                            break;
                        }
                        Velleza.Stage2D.I.Animation = "Buy:Close";
                        Coins.Update( money, oldPlayer.ToLong( "money" ), reason );
                        break;
                    // LevelUp returns at once, which skips the pending adjustment, the ME dispatch
                    // and the seat refresh.
                    case "LevelUp":
                        return;
                    // Each levelup adds its gift and one level to the pending totals, e.g. gifts
                    // of 500 and 700 leave 1200 pending over 2 levels.
                    case "levelup":
                        Calrario.Analytics.Singleton.SendLevel( player.ToInt( "level" ) );
                        _levelUpMoney += player.ToLong( "gift" );
                        _levelUpCounter++;
                        SummaryModel.Setup( oldPlayer, player );
                        break;
                    // Coins count up from the old money minus the daily bonus money when one
                    // exists, e.g. old 1000, bonus 200 and new 1400 start at 800.
                    case "AdCompleted":
                        long payableMoney = 0;
                        var dailyBonus = BonusModel.GetBonusClaimInfo( "daily" );
                        if( dailyBonus != null ) {
                            payableMoney = dailyBonus.Money;
                        }

                        Coins.Update( money, oldPlayer.ToLong( "money" ) - payableMoney, reason );
                        break;
                    // These reasons animate the coins straight from the old amount to the new one.
                    case "bonus:lobbyadbonus":
                    case "pagepost":
                    case "referral":
                    case "pushnotification":
                    case "rate":
                        Coins.Update( money, oldPlayer.ToLong( "money" ), reason );
                        break;
                    // Other reasons show a summary only when the update carries gndxp.
                    default:
                        if( player.ContainsKey( "gndxp" ) ) {
                            SummaryModel.Setup( oldPlayer, player );
                        }
                        break;
                }

                // Shows money and level minus unclaimed level-up gains, e.g. 3000 money with 1000
                // pending shows 2000. Only a value this update brought is lowered; one it lacks was
                // lowered already.
                if( _levelUpMoney > 0 ) {
                    if( player.ContainsKey( "money" ) ) {
                        GlobalModel.ME[ "money" ] = GlobalModel.myMoney - _levelUpMoney;
                    }
                    if( player.ContainsKey( "level" ) ) {
                        GlobalModel.ME[ "level" ] = GlobalModel.myLevelId - _levelUpCounter;
                    }
                }
                Velleza.Binding.DispatchByTag( TagME, GlobalModel.ME );
            }

            ( Velleza.Scene2D.currentScene as Table.TableScene )?.RefreshSeats();
        }

        public override void receiveGift ( Dynamic gift )
        {
            // Player ids are mapped to seat numbers, and a negative number for either side drops
            // the gift.
            var receiver = GlobalModel.tableModel.getSeatNoByPlayerId( gift.ToInt( "receiver" ) );
            var sender = GlobalModel.tableModel.getSeatNoByPlayerId( gift.ToDynamic( "sender" ).ToInt( "id" ) );
            if( receiver < 0 || sender < 0 ) {
                return;
            }
            // The gift is stored on the receiver's seat before the scene animates it from sender
            // to receiver.
            var seat = GlobalModel.tableModel.seats[ receiver ] as Dynamic;
            seat[ "gift" ] = gift;
            ( Velleza.Scene2D.currentScene as TableScene )?.ReceiveGift( receiver, sender );
        }

        /// <summary>
        /// Refreshes the turn timer on the table scene when one is current.
        /// </summary>
        public void RefreshTurnTimer ( bool timer = false )
        {
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.RefreshTurnTimer();
        }

        /// <summary>
        /// This and the following move handlers forward to the table scene while it is current; on
        /// any other scene the move is dropped.
        /// </summary>
        public void PickFromBoard ( int seat )
        {
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.PickFromBoard( seat );
        }

        public void PickFromBoardAndThrow ( int seat, int stone, bool timeout )
        {
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.PickFromBoardAndThrow( seat, stone, timeout );
        }

        public void PickFromPlayer ( int seat, int stone )
        {
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.PickFromPlayer( seat, stone );
        }

        public void PickFromPlayerAndThrow ( int seat, int stone, bool timeout )
        {
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.PickFromPlayerAndThrow( seat, stone, timeout );
        }

        public void ThrowStone ( int seat, int stone, bool timeout )
        {
            ( Velleza.Scene2D.currentScene as Table.TableScene )?.ThrowStone( seat, stone, timeout );
        }

        public void OutOfStones ()
        {
        }

        public override void refreshChat ( Dynamic chat = null )
        {
            // The chat value is dispatched as given, including null.
            Velleza.Binding.DispatchByTag( "TableChat", chat );
        }

        /// <summary>
        /// Refreshes the scene without the full flag. It logs twin mode by name only for a seat
        /// index of zero or more whose seat is occupied, so -1 skips the log.
        /// </summary>
        public void RefreshTwinInfo ( int seat )
        {
            var ts = Velleza.Scene2D.currentScene as Table.TableScene;
            if( ts != null ) {
                ts.Refresh( false );
                if( seat > -1 && GlobalModel.tableModel.seats[ seat ] != null ) {
                    ts.GameLog( GameLog.TwinMode, GlobalModel.tableModel.seats[ seat ].ToString( "name" ) );
                }
            }
        }
    }
}
