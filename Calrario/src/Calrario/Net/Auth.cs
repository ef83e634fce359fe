/*
 * Signs the player in with a chosen login type. It may first get a Facebook token or an Apple
 * authorization code from their plugins, then calls Api.Login with the device keys and those
 * credentials. On success it records the device key and login type, points Api at the returned
 * service host, and fills GlobalModel with the player id and the game connection parameters that
 * GlobalModel.refreshPlayer later reads. Every outcome, success or failure, reaches the caller
 * only through the callback. Logout ends the Facebook session, stops the game network and returns
 * to the login layout.
 */
using System;
using Velleza;
using Calrario.Model;

namespace Calrario.Net
{
    public class Auth
    {
        static public bool Reconnecting = true;

        /// <summary>
        /// Returns void, so callers cannot await it, and the callback is the only way the result
        /// comes back. When machineKey is given, it replaces both the current key and the stored
        /// last key sent to the server.
        /// </summary>
        static public async void Login(LoginType type, Action<LoginModel> callback, string[] fbPermissions = null, string machineKey = null)
        {
            string fbtoken = null;
            string appleAuthCode = null;

            string deviceKey = machineKey ?? Key.Value;
            string storedDeviceKey = machineKey ?? UserPreferences.LastDeviceKey;

            // With Facebook type but no permissions, the plugin step is skipped and fbtoken stays
            // null, so the server call goes out with a null token.
            if (type == LoginType.Facebook && fbPermissions != null)
            {
                var fbCallBack = await Velleza.Plugin.Facebook.FbHelper.Login(fbPermissions);

                // Any failure clears the plugin session and the stored login type. A user cancel
                // maps to CancelFbLogin, and every other failure maps to InvalidFbToken.
                if (fbCallBack.Response != Velleza.Plugin.Facebook.ResponseType.Success)
                {
                    await Velleza.Plugin.Facebook.FbHelper.LogOut();

                    UserPreferences.LastLoginType = LoginType.None;

                    if(fbCallBack.Response == Velleza.Plugin.Facebook.ResponseType.SignInError && fbCallBack.Exception != null)
                    {
                        Analytics.Singleton.TrackFbLoginError(fbCallBack.Exception, UserPreferences.LastDeviceKey);
                    }

                    callback?.Invoke(new LoginModel
                    {
                        ErrorCode = fbCallBack.Response == Velleza.Plugin.Facebook.ResponseType.CancelledByUser ? (int)LoginError.CancelFbLogin : (int)LoginError.InvalidFbToken
                    });
                    return;
                }

                fbtoken = Velleza.Plugin.Facebook.FbHelper.Token;
            }
            else if (type == LoginType.Apple)
            {
                var appleAuth = await Velleza.Plugin.AppleSignIn.Helper.Login();

                if (string.IsNullOrEmpty(appleAuth))
                {
                    callback?.Invoke(new LoginModel
                    {
                        ErrorCode = (int)LoginError.InvalidAppleLogin
                    });
                    return;
                }

                appleAuthCode = appleAuth;
            }

            var response = await Api.Login(type, storedDeviceKey, deviceKey, type == LoginType.Facebook ? fbtoken : null, appleAuthCode);

            if (response != null && response.Success)
            {
                Analytics.Singleton.TrackRetention();

                UserPreferences.LastDeviceKey = Key.Value;
                UserPreferences.LastLoginType = type;

                // Later Api calls go to the service host returned by this login.
                Api.ApiUrl = response.ServiceHost;

                GlobalModel.isNewPlayer = response.IsNew;
                GlobalModel.myId = response.PlayerId.ToInt();

                Dynamic networkParams = new Dynamic();
                networkParams["host"] = response.GameHost;
                networkParams["port"] = response.GamePort;
                networkParams["session"] = response.SessionId;
                networkParams["player"] = response.PlayerId;
                networkParams["portAlternatives"] = response.GamePortAlternatives;
                networkParams["serviceHost"] = response.ServiceHost;

                GlobalModel.gameNetworkParams = networkParams;

                callback?.Invoke(response);
                return;
            }
            else if (response != null && response.ErrorCode != 0)
            {
                // The Facebook session is dropped only when this call got the token from the
                // plugin and the server rejected it.
                if (type == LoginType.Facebook && fbPermissions != null && response.ErrorCode == (int)LoginError.InvalidFbToken)
                {
                    await Velleza.Plugin.Facebook.FbHelper.LogOut();
                }

                callback?.Invoke(new LoginModel
                {
                    ErrorCode = response.ErrorCode,
                    BanDuration = response.BanDuration
                });
            }
            else
            {
                // Reached on a null response, or on a reply that is not a success and whose error
                // code is 0.
                callback?.Invoke(new LoginModel
                {
                    ErrorCode = Api.InternetFiltered ? (int)LoginError.InternetFilter : (int)LoginError.WebserverError
                });
            }
        }

        /// <summary>
        /// The Facebook logout is awaited before the network is killed. Forced also clears the
        /// stored login type, which otherwise stays.
        /// </summary>
        static public async void Logout(string loginXmlPath, bool forced = false)
        {
            if (UserPreferences.LastLoginType == LoginType.Facebook)
            {
                await Velleza.Plugin.Facebook.FbHelper.LogOut();
            }

            if (forced)
            {
                UserPreferences.LastLoginType = LoginType.None;
            }

            GameNetwork.I?.kill();

            Module.OfferModule.LastRefreshTime = 0;

            Scene2D.GotoByLayout(loginXmlPath);
        }
    }
}
