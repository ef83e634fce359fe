/*
 * Runs the login flow and what follows a successful login. Login hands the chosen login type and
 * the Facebook permission list to Auth.Login. Its callback stores the response, then either queues
 * follow-up steps in Steps and runs the first through Proceed, or shows an error animation and
 * sets Error. Later steps run only when UI actions call Proceed again, for example through
 * PrivacyStepAccept. Privacy acceptance is kept in Storage through PrivacyStatus, so Init can show
 * the privacy screen before any login.
 */
using Velleza;
using Velleza.Plugin.FireBase;
using Calrario.Model;
using Calrario.Net;
using System;
using System.Collections.Generic;

namespace Calrario.Module
{
    public class AuthModule2 : Group2D, IBindingContext
    {
        /// <summary>
        /// The string is comma-separated and is split anew on each Login call, so a change takes
        /// effect on the next login.
        /// </summary>
        public static void SetFbPermissions(string permissions)
        {
            _fbPermissions = permissions;
        }

        public long BanDuration;

        public Binding AppleLoginAvailable = new Binding(false);
        public string LogoutPath = "layout/scenes/login/scene.xml";
        public Binding Error = new Binding(null);
        public Binding IsPrivacyEverAccepted = new Binding(0);

        /// <summary>
        /// FIFO queue of post-login actions filled by the Login callback. Each Proceed call removes
        /// and runs one entry.
        /// </summary>
        private List<Action> Steps = new List<Action>();

        private LoginModel _response;
        private const string _privacyStatus = "__privacyStatus__";

        public override void Init()
        {
            if (PrivacyStatus == 0)
            {
                IsPrivacyEverAccepted.Value = PrivacyStatus;
                Stage2D.I.Animation = "Auth:Privacy";
            }
        }


        private static string _fbPermissions = "public_profile,user_friends,user_gender";
        public async void Login(LoginType type)
        {
            string analyticsLoginTypeResult;
            Stage2D.I.Animation = "Auth:OnLogin";
            Auth.Login(type, response =>
            {
                _response = response;
                // A null response counts as WebserverError, so the error branch covers it and the
                // Success branch can dereference response.
                var error = (LoginError)(response?.ErrorCode ?? (int)LoginError.WebserverError);
				if (response != null)
					BanDuration = response.BanDuration;

				if (error == LoginError.Success)
                {
                    analyticsLoginTypeResult = "Success";
					GameNetwork.I?.kill();
					// The step order is privacy, then new version, then connect. The game
					// connection runs last, after the screens that need user input.
					if (response.Privacy < 1)
						Steps.Add(PrivacyStep);
					
					if (GameInfo.Build < response.AvailableVersion)
						Steps.Add(NewVersionStep);

                    Steps.Add(ConnectToGameStep);
                    Proceed();
				}
				else
                {
                    analyticsLoginTypeResult = "Fail " + error.ToString();
                    // OldVersion and Banned get their own screens. Every other error code shares
                    // the generic error animation.
                    Stage2D.I.Animation = error == LoginError.OldVersion ? "Auth:OldVersion" : error == LoginError.Banned ? "Auth:Banned" : "Auth:OnError";
                    Error.Value = (int)error;
                }
                FireBaseHelper.SetUserProperty("user_login_type", type.ToString());
                Analytics.Singleton.TrackLogin(type, analyticsLoginTypeResult, response);
			}, _fbPermissions.Split(","));
        }

        public void GuestLogin()
        {
            Login(LoginType.Guest);
        }

        public void FacebookLogin()
        {
            Login(LoginType.Facebook);
        }

        public void AppleLogin()
        {
            Login(LoginType.Apple);
        }

        public void Logout()
        {
            Auth.Logout(LogoutPath, true);
        }

        public void Reconnect()
        {
            // No login type is stored yet, so there is nothing to reconnect with.
            if (UserPreferences.LastLoginType == LoginType.None)
                return;
            Login(UserPreferences.LastLoginType);
        }

        /// <summary>
        /// Proceed needs at least one queued step. On an empty list, Steps[0] throws
        /// ArgumentOutOfRangeException. The step is removed before it runs, so a step that calls
        /// Proceed itself moves on to the next entry.
        /// </summary>
        public void Proceed()
        {
            var step = Steps[0];
            Steps.RemoveAt(0);
            step();
        }


        async void PrivacyStep()
        {
            // Setting 1 here marks that the privacy screen came from the post-login queue.
            // PrivacyStepAccept then knows it must advance the queue, which it does not do for the
            // screen Init shows, where the value is 0.
            IsPrivacyEverAccepted.Value = 1;
            Stage2D.I.Animation = "Auth:Privacy";
        }
        
        void NewVersionStep()
        {
            Stage2D.I.Animation = "Auth:NewVersion";
        }

        void ConnectToGameStep()
        {
            // Connects only when network parameters are present, and starts the game network after
            // a 500 ms delay.
            if(GlobalModel.gameNetworkParams != null)
                Timer.delay(() =>
                {
                    GameNetwork.start();
                }, 500);
        }

        public async void PrivacyStepAccept()
        {
            // Proceed runs before the agreement request is awaited, so the next step does not wait
            // for the server reply.
            if ((int)IsPrivacyEverAccepted.Value == 1)
                Proceed();
            await Api.AcceptAgreement<AgreementModel>();
            PrivacyStatus = 1;
        }

        public int PrivacyStatus
        {
            // Reads 0 when nothing has been stored, so a first launch counts as not accepted.
            get { return Storage.Load<int>(_privacyStatus, 0); }
            set { Storage.Save(_privacyStatus, value); }
        }
    }
}
