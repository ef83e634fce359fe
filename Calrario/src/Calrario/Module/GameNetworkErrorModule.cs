/*
 * Drives the game-network error panel from two bindings. A change to ErrorCode, fired under
 * TriggerTag, either opens the panel and starts recovery, or handles NetworkKilled by comparing
 * _reconnectattempt with TotalReconnectAttempt. A change to the "ME" binding closes the panel and
 * resets the recovery state. Reconnect restarts GameNetwork and counts the attempt. With
 * TotalReconnectAttempt 1, a NetworkKilled that arrives after one Reconnect finds 1 < 1 false and
 * shows the failed screen.
 */
using Velleza;
using Calrario.Model;
using Calrario.Net;

namespace Calrario.Module
{
    public class GameNetworkErrorModule : Group2D, IBindingContext
    {
        public const string TriggerTag = "GameNetworkErrorModule:Trigger";
        public Binding ErrorCode = new Binding(0,TriggerTag);
        public Binding Error = new Binding(null);
        public Binding Me = new Binding(null,"ME");

        public int TotalReconnectAttempt = 1;

        int _reconnectattempt = 0;
        bool _tryingToRecover = false;

        public GameNetworkErrorModule()
        {
            ErrorCode.OnChange = (sprite, value, old) =>
            {
                var error = (LoginError)value.ToInt();
                if (error == LoginError.NetworkKilled)
                {
                    // NetworkKilled keeps the retryable message only while a recovery is underway
                    // and attempts remain. If no recovery was started, or the limit is reached, it
                    // escalates to WebserverError.
                    if (_tryingToRecover && _reconnectattempt < TotalReconnectAttempt)
                        Error.Value = (int)LoginError.NetworkKilled;
                    else
                    {
                        Error.Value = (int)LoginError.WebserverError;
                        Stage2D.I.Animation = "GameNetworkError:Failed";
                    }
                   
                }
                else
                {
                    Stage2D.I.Animation = "GameNetworkError:Open";
                    Error.Value = (int)value;
                    // Marks recovery as started, so a later NetworkKilled is first treated as
                    // retryable.
                    _tryingToRecover = true;
                }
                
                return true;
            };
            // Any change to the "ME" binding is read as a successful reconnect, so the panel
            // closes and both counters start over.
            Me.OnChange = (sprite, value, old) =>
            {
                Stage2D.I.Animation = "GameNetworkError:Close";
                _reconnectattempt = 0;
                _tryingToRecover = false;
                return true;
            };
        }

        public void Reconnect()
        {
            GameNetwork.start();
            _reconnectattempt++;
            // Shows GameserverDc while the restart is pending.
            Error.Value = (int)LoginError.GameserverDc;
        }
    }
}
