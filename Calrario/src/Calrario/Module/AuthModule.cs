/*
 * Runs the login flow for a UI sprite. Login calls Auth.Login with the chosen type and the
 * comma-split permission list, and stores the reply, error code and ban duration. A failed reply
 * fires OnError. A successful one starts the post-login chain in NextStep, a counter over
 * _authStep. Step 1 shows the agreement when the reply's Privacy is below 1. Step 2 raises
 * OnNewVersion when the build is older than the server's available version. After that, the game
 * network starts half a second later if network params exist. Either pause stops the chain until
 * NextStep is called again.
 */
using System;
using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario.Module
{
	public class AuthModule : UISprite, IBindingContext
	{
		/// <summary>
		/// The field is static, so the new comma-separated list applies to every later Login on any
		/// instance.
		/// </summary>
		public static void SetFbPermissions(string permissions)
        {
			_fbPermissions = permissions;
        }

		public Binding AppleLoginAvailable = new Binding(false);
		public Binding GuestAvailable = new Binding(true);
		/// <summary>
		/// True only when the stored last login type was Facebook at the moment this instance was
		/// created.
		/// </summary>
		public Binding FBConnect = new Binding(UserPreferences.LastLoginType == LoginType.Facebook);
        public string LogoutPath = "layout/login.scene.xml";

   		public Action<Sprite2D> OnNewVersion;
		public Action<Sprite2D> OnError;

		public Action<Sprite2D> OnLogin;
		public Action<Sprite2D> OnAuth;
		public Action<Sprite2D> OnLogout;

		public int ErrorCode;
		public long BanDuration;
		private int _authStep;
		private LoginModel _response;

		private static string _fbPermissions = "public_profile,user_friends,user_gender";

		public async void Login(LoginType type)
		{
			string result;
			// Resetting the counter makes the first NextStep after this login land on step 1
			// again.
			_authStep = 0;
            OnLogin?.Invoke(this);
			Analytics.Singleton.TrackLoginIntent(type);
			Auth.Login(type, (response) => {
                _response = response;
                // A null response counts as WebserverError; otherwise the server error code maps straight
                // onto LoginError.
                var err = response == null ? LoginError.WebserverError : (LoginError)response.ErrorCode;
                if (response != null)
                    BanDuration = response.BanDuration;
                ErrorCode = (int)err;

                if (err == LoginError.Success)
                {
                    result = "Success";
                    // Any existing game network instance is killed before the steps run, since the
                    // chain may end in GameNetwork.start.
                    GameNetwork.I?.kill();
                    NextStep();
                }
                else
                {
                    result = "Fail " + err.ToString();
                    OnError?.Invoke(this);
                }
				Analytics.Singleton.TrackLogin(type, result, response);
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
            OnLogout?.Invoke(this);
			Auth.Logout(LogoutPath, true);
		}

		public void Reconnect()
        {
            // Repeats whichever login type preferences last recorded.
            Login(UserPreferences.LastLoginType);
        }

		public void StartNetwork()
		{
			// The network start and OnAuth run 500 ms later through Timer.delay, not at once.
			Timer.delay (()=>{
				GameNetwork.start();
	            OnAuth?.Invoke(this);
			}, 500);
		}

		public void NextStep()
		{
			// Example: after login the counter goes from 0 to 1. If Privacy is 1 or more it moves
			// to 2, and if the build is current it moves to 3 and reaches the network check. A
			// call made after the agreement pause starts at 2.
			_authStep++;

			if (_authStep == 1)
			{
				if (_response != null && _response.Privacy < 1)
				{
					ShowAgreement();
					return;
				}
				_authStep++;
			}

			if (_authStep == 2)
			{
				// Without an OnNewVersion handler this step is skipped, not blocked.
				if (_response != null && GameInfo.Build < _response.AvailableVersion && OnNewVersion != null)
				{
					OnNewVersion(this);
					return;
				}
				_authStep++;
			}

			// With no network params the chain stops here, so StartNetwork is not called and
			// OnAuth never fires.
			if (GlobalModel.gameNetworkParams != null)
				StartNetwork();
		}

		async void ShowAgreement()
		{
			var agreement = await Api.ShowAgreement () as string;
			// A null agreement, or one whose value converts to -1, means nothing to show, so the
			// chain goes on to step 2.
			if (agreement == null || agreement.ToInt() == -1)
			{
				NextStep ();
				return;
			}

			// Otherwise the string is loaded as layout XML and added to the stage.
			Stage2D.I.AddChild(XmlLoader.loadFromString (agreement));
		}
	}

}
