// Stand-in for the Facebook Android SDK binding (Xamarin.Facebook.*): login, tokens, game requests, graph, app links, app events, no network.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Org.Json;
using Stubs.Sdk;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public static class FacebookSdk
    {
        public static bool AutoInitEnabled { get; set; }

        /// <summary>
        /// An empty body: nothing is set up here, whereas the SDK's FullyInitialize initializes the
        /// SDK.
        /// </summary>
        public static void FullyInitialize() { }
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();

        class CallbackManager : ICallbackManager
        {
            /// <summary>No login activity runs here, so no result is ever routed.</summary>
            public bool OnActivityResult(int requestCode, int resultCode, Intent data) => false;
        }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public class AccessToken
    {
        public AccessToken(string token, string userId, ICollection<string> permissions)
        {
            Token = token;
            UserId = userId;
            Permissions = permissions;
        }

        public static AccessToken CurrentAccessToken { get; set; }
        /// <summary>
        /// Only a null check here; the SDK's check also counts an expired token as inactive.
        /// </summary>
        public static bool IsCurrentAccessTokenActive => CurrentAccessToken != null;

        public string Token { get; }
        public string UserId { get; }
        /// <summary>The permissions granted: those the login asked for.</summary>
        public ICollection<string> Permissions { get; }
    }

    public enum HttpMethod
    {
        Get,
        Post,
        Delete,
    }

    /// <summary>A graph request; every request answers an empty list {"data":[]}.</summary>
    public class GraphRequest
    {
        readonly ICallback callback;

        public interface ICallback
        {
            void OnCompleted(GraphResponse response);
        }

        public GraphRequest(AccessToken accessToken, string graphPath, Bundle parameters, HttpMethod httpMethod, ICallback callback)
        {
            // Token, path, parameters and method are dropped here; the SDK sends them to the Graph
            // API.
            this.callback = callback;
        }

        public void ExecuteAsync() => UiThread.Post(() => callback.OnCompleted(new GraphResponse { JSONObject = new JSONObject("{\"data\":[]}") }));
    }

    public class GraphResponse
    {
        public JSONObject JSONObject { get; internal set; }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object { }

    /// <summary>Logs in without a dialog: the result goes straight to the registered callback.</summary>
    public class LoginManager
    {
        public enum Outcome
        {
            Success,
            Cancel,
            Error,
        }

        /// <summary>How the next login ends; it returns to Success after each login.</summary>
        public static Outcome NextResult = Outcome.Success;

        public static LoginManager Instance { get; } = new LoginManager();

        IFacebookCallback callback;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => this.callback = callback;

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            var outcome = NextResult;
            NextResult = Outcome.Success;
            UiThread.Post(() =>
            {
                switch (outcome)
                {
                    case Outcome.Success:
                        AccessToken.CurrentAccessToken = new AccessToken("EAA" + Guid.NewGuid().ToString("N"), "10" + Random.Shared.NextInt64(1000000000000L, 9999999999999L), new List<string>(permissions));
                        callback?.OnSuccess(new LoginResult());
                        break;
                    case Outcome.Cancel:
                        callback?.OnCancel();
                        break;
                    default:
                        callback?.OnError(new FacebookException("Login failed"));
                        break;
                }
            });
        }

        public void LogOut() => AccessToken.CurrentAccessToken = null;
    }
}

namespace Xamarin.Facebook.Share.Model
{
    public class GameRequestContent
    {
        internal string message, title;
        internal string[] recipients;

        public class Builder
        {
            readonly GameRequestContent content = new GameRequestContent();

            public Builder SetMessage(string message) { content.message = message; return this; }
            public Builder SetTitle(string title) { content.title = title; return this; }
            public Builder SetRecipients(string[] recipients) { content.recipients = recipients; return this; }
            public GameRequestContent Build() => content;
        }
    }
}

namespace Xamarin.Facebook.Share.Widget
{
    /// <summary>Prints the request it would show.</summary>
    public class GameRequestDialog
    {
        public GameRequestDialog(Activity activity) { }

        public void Show(Xamarin.Facebook.Share.Model.GameRequestContent content) =>
            Console.WriteLine($"facebook game request: {content.title}: {content.message} -> {string.Join(",", content.recipients ?? new string[0])}");
    }
}

namespace Xamarin.Facebook.AppLinks
{
    /// <summary>No app was installed from a deferred link here, so the fetch answers null.</summary>
    public class AppLinkData
    {
        public interface ICompletionHandler
        {
            void OnDeferredAppLinkDataFetched(AppLinkData appLinkData);
        }

        public Android.Net.Uri TargetUri { get; }

        /// <summary>
        /// The handler runs at once on the calling thread, where the SDK calls it later from a
        /// background thread.
        /// </summary>
        public static void FetchDeferredAppLinkData(Context context, ICompletionHandler completionHandler) => completionHandler.OnDeferredAppLinkDataFetched(null);
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger
    {
        public static AppEventsLogger NewLogger(Context context) => new AppEventsLogger();

        /// <summary>
        /// An empty body: no event is recorded or sent, unlike the SDK's logger.
        /// </summary>
        public void LogEvent(string eventName, Bundle parameters) { }
    }
}
