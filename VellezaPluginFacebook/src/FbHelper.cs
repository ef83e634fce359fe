using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Facebook;
using Xamarin.Facebook.AppLinks;
using Xamarin.Facebook.AppEvents;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Share;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook.Share.Model;

namespace Velleza.Plugin.Facebook
{
    /// <summary>
    /// Numeric values: Success 1, CancelledByUser 0, SignInError -1.
    /// </summary>
    public enum ResponseType
    {
        Success = 1,
        CancelledByUser = 0,
        SignInError = -1,
    }

    /// <summary>
    /// How a login ended; Exception is the SDK's error for SignInError, when it gave one.
    /// </summary>
    public class LoginResponse
    {
        public LoginResponse(ResponseType response, Exception exception = null) { Response = response; Exception = exception; }
        public ResponseType Response { get; }
        public Exception Exception { get; }
    }

    public static class FbHelper
    {
        private static FacebookCallback<LoginResult> _loginCallback = null;
        private static ICallbackManager _callbackManager;
        private static Activity _currentActivity;
        private static TaskCompletionSource<LoginResponse> _loginTaskSource;
        private static bool _initalized = false;
        private static bool _saveInstallSource = false;

        public static string Token { get; internal set; }

        private static string FriendList { get; set; } = null;

        // Call this when the game is initialized or the login status is needed.
        public static void Initialize(Activity activity, bool saveInstallSource = true)
        {
            // Only the first call has any effect. Later calls keep the first activity and
            // saveInstallSource value.
            if (_initalized)
            {
                return;
            }

            _saveInstallSource = saveInstallSource;
            _currentActivity = activity;

            FacebookSdk.AutoInitEnabled = true;
            FacebookSdk.FullyInitialize();

            _callbackManager = CallbackManagerFactory.Create();

            _loginCallback = new FacebookCallback<LoginResult>
            {
                HandleSuccess = (loginResult) =>
                {
                    if (_loginTaskSource != null)
                    {
                        // The token is read from the SDK's current access token rather than from
                        // loginResult; a null token is reported as SignInError even though the SDK
                        // called success.
                        Token = AccessToken.CurrentAccessToken.Token;
                        if (Token != null)
                        {
                            _loginTaskSource.TrySetResult(new LoginResponse(ResponseType.Success));
                        }
                        else
                        {
                            _loginTaskSource.TrySetResult(new LoginResponse(ResponseType.SignInError));
                        }
                    }
                },

                HandleCancel = () =>
                {
                    if (_loginTaskSource != null)
                    {
                        _loginTaskSource.TrySetResult(new LoginResponse(ResponseType.CancelledByUser));
                    }
                },

                HandleError = (loginError) =>
                {
                    if (_loginTaskSource != null)
                    {
                        _loginTaskSource.TrySetResult(new LoginResponse(ResponseType.SignInError, loginError));
                    }
                }
            };

            // Instance of ILoginManager
            LoginManager.Instance.RegisterCallback(_callbackManager, _loginCallback);

            // The flag is set before the deep link fetch, so a callback from that fetch sees an
            // initialized helper.
            _initalized = true;

            // Try to retrieve Facebook Deep Link
            GetFbDeepLink();
        }

        /// <summary>
        /// Forward the activity's OnActivityResult here so the callback manager can route the login
        /// dialog's result to the registered callback. Initialize must have run first, because the
        /// callback manager is created there.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            _callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }

        // Call this when the user requests logging in.
        // Logging in will prompt the user for permissions, which is also done via a callback.
        // https://developers.facebook.com/docs/unity/reference/current/FB.LogInWithReadPermissions
        public static Task<LoginResponse> Login(string[] permissions)
        {
            // Each call replaces the shared task source, so the login callbacks only ever complete
            // the most recent Login task; an earlier task still waiting gets no result from them.
            _loginTaskSource = new TaskCompletionSource<LoginResponse>();

            // RunOnUiThread invokes a user defined runnable on the UI thread.
            _currentActivity.RunOnUiThread(() =>
            {
                // An active access token is reused instead of prompting again.
                if (AccessToken.CurrentAccessToken != null && AccessToken.IsCurrentAccessTokenActive)
                {
                    Token = AccessToken.CurrentAccessToken.Token;
                    // Same outcome mapping as the login callback: a missing token string counts as
                    // SignInError.
                    _loginTaskSource.TrySetResult(new LoginResponse((Token != null) ? ResponseType.Success : ResponseType.SignInError));
                    return;
                }

                // The result arrives later through HandleActivityResult and then _loginCallback.
                LoginManager.Instance.LogInWithReadPermissions(_currentActivity, permissions);
            });

            return _loginTaskSource.Task;
        }

        // Call this when the user requests logging out.
        // https://developers.facebook.com/docs/unity/reference/current/FB.LogOut
        public static Task<ResponseType> LogOut()
        {
            TaskCompletionSource<ResponseType> taskSource = new TaskCompletionSource<ResponseType>();

            if (_initalized)
            {
                LoginManager.Instance.LogOut();
            }

            // LogOut always completes synchronously with Success, whether or not the SDK was
            // initialized.
            taskSource.TrySetResult(ResponseType.Success);

            return taskSource.Task;
        }

        // Check if the user has granted this permission.
        public static bool HasAccessTo(string permission)
        {
            AccessToken token = AccessToken.CurrentAccessToken;

            // With no token, this returns false. Otherwise a permission counts as granted only when
            // it is in the token's granted list.
            return token != null && token.Permissions != null && token.Permissions.Contains(permission);
        }

        #region Games

        // https://developers.facebook.com/docs/unity/reference/current/FB.AppRequest
        public static void SendGameInvite(string[] ids, string title, string message)
        {
            _currentActivity.RunOnUiThread(() =>
            {
                // The game request content is built and shown on the UI thread, addressed to the
                // given recipient ids.
                GameRequestContent content =
                    new GameRequestContent.Builder().SetMessage(message).SetTitle(title).
                        SetRecipients(ids).Build() as GameRequestContent;

                new GameRequestDialog(_currentActivity).Show(content);
            });
        }

        public static Task<string> GetFriendList()
        {
            TaskCompletionSource<string> taskSource = new TaskCompletionSource<string>();

            // A current access token is required, since its user id builds the "/{id}/friends"
            // path. The callback completes the task.
            GraphRequest graphrequest = new GraphRequest(AccessToken.CurrentAccessToken, "/" + AccessToken.CurrentAccessToken.UserId + "/friends", null, Xamarin.Facebook.HttpMethod.Get, new GraphRequestCallback(taskSource));
            graphrequest.ExecuteAsync();

            return taskSource.Task;
        }

        #endregion

        #region Log

        // https://developers.facebook.com/docs/unity/reference/current/FB.GetDeepLink
        private static void GetFbDeepLink()
        {
            // Callback registered with FetchDeferredAppLinkData may be called on a background thread
            AppLinkData.FetchDeferredAppLinkData(_currentActivity, new FacebookApplinkDataReceiver());
        }

        internal static void SaveInstallSource(string source)
        {
            // Respects the saveInstallSource choice passed to Initialize.
            if (!_saveInstallSource)
            {
                return;
            }

            ISharedPreferences prefs = _currentActivity.GetSharedPreferences("vellezaPrefs", FileCreationMode.Private);

            try
            {
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("__installsrc__", source);
                // Commit writes synchronously. Any exception is swallowed, leaving no source
                // stored.
                editor.Commit();
            }
            catch (Exception)     // No source saved
            {
            }
        }

        #endregion

        #region Log Achievement

        public static void LogAchievedLevel(int level)
        {
            try
            {
                Bundle parameters = new Bundle();
                // The level is sent as a string parameter of the standard level-achieved event.
                parameters.PutString("fb_level", level.ToString());

                // The AppEventsLogger class provides the primary point of interaction for applications to log their analytics events.
                AppEventsLogger logger = AppEventsLogger.NewLogger(_currentActivity);
                logger?.LogEvent("fb_mobile_level_achieved", parameters);
            }
            catch (Exception)
            {

            }
        }

        #endregion
        

        class GraphRequestCallback : Java.Lang.Object, GraphRequest.ICallback
        {
            private readonly TaskCompletionSource<string> _taskSource;

            public GraphRequestCallback(TaskCompletionSource<string> taskSource)
            {
                _taskSource = taskSource;
            }

            public void OnCompleted(GraphResponse response)
            {
                // A missing response or body gives a null result rather than an exception, and
                // clears the stored list.
                if (response == null || response.JSONObject == null)
                {
                    FriendList = null;
                    _taskSource?.TrySetResult(null);
                    return;
                }

                // Only the "data" array is kept, serialized back to a JSON string. The same string
                // is stored in FriendList and returned.
                FriendList = response.JSONObject.GetJSONArray("data").ToString();
                _taskSource?.TrySetResult(FriendList);
            }
        }
    }


    /// <summary>
    /// Receive facebook applink data.
    /// </summary>
    public class FacebookApplinkDataReceiver : Java.Lang.Object, AppLinkData.ICompletionHandler
    {
        public void OnDeferredAppLinkDataFetched(AppLinkData appLinkData)
        {
            // The install source is saved only when the deferred link has a target URI. This
            // handler may run on a background thread.
            if (appLinkData != null && appLinkData.TargetUri != null)
            {
                FbHelper.SaveInstallSource(appLinkData.TargetUri.ToString());
            }
        }
    }


    /// <summary>
    /// Generic facebook callback.
    /// </summary>
    /// <typeparam name="TResult">The 1st type parameter.</typeparam>
    internal class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
    {
        public Action HandleCancel { get; set; }

        public Action<FacebookException> HandleError { get; set; }

        public Action<TResult> HandleSuccess { get; set; }

        public void OnCancel()
        {
            HandleCancel?.Invoke();
        }

        public void OnError(FacebookException error)
        {
            HandleError?.Invoke(error);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            // The result is cast to the Java type TResult before the handler sees it. An unset
            // handler is skipped.
            HandleSuccess?.Invoke(result.JavaCast<TResult>());
        }
    }
}
