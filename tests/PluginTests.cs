/*
 * Drives the ad, push-notification and Facebook wrappers through their public callbacks and checks
 * what the game side observes. Each test wires its delegates to TaskCompletionSource objects or
 * lists before starting the SDK call. It then awaits them with the shared timeout, so a missing
 * callback fails the test instead of hanging it. Static settings changed by a test,
 * IronSource.RewardAmount and LoginManager.NextResult, are put back in finally blocks because the
 * singletons and statics outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Com.Ironsource.Mediationsdk;
using Velleza.Plugin.Ad;
using Velleza.Plugin.Facebook;
using Velleza.Plugin.OneSignal;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xunit;

/// <summary>The plugin wrappers as the game and the host call them, over the SDK stand-ins.</summary>
[Collection("Plugins")]
public class PluginTests
{
    /// <summary>
    /// Upper bound for every WaitAsync here; a callback not raised within it ends the test with a
    /// TimeoutException.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task RewardedVideoReportsReadyOpenImpressionAndRewardOnDismiss()
    {
        var ad = AdAPI.Singleton;
        var events = new List<string>();
        ImpressionData impression = null;
        // TrySetResult is used on these sources so a callback raised twice does not throw on an
        // already completed task.
        var available = new TaskCompletionSource<bool>();
        var ready = new TaskCompletionSource();
        var dismissed = new TaskCompletionSource();
        ad.OnRewardedVideoAvailability = a => available.TrySetResult(a);
        ad.OnRewardedReady = () => ready.TrySetResult();
        ad.OnRewardedOpen = () => events.Add("open");
        ad.OnImpression = data => { impression = data; events.Add("impression"); };
        ad.OnRewardedDismiss = reward => { events.Add("dismiss " + reward); dismissed.TrySetResult(); };
        // A reward of 5 can be told apart from the value 1 put back in finally, so the dismiss
        // argument proves where it came from.
        IronSource.RewardAmount = 5;
        try
        {
            // Initialization comes first: availability is raised from it, and IsReady is asserted
            // only after that callback has reported true.
            AdAPI.Initialize(new Activity(), "app-key");
            Assert.True(await available.Task.WaitAsync(Wait));
            Assert.True(ad.IsReady);

            ad.LoadRewardedVideo("placement");
            await ready.Task.WaitAsync(Wait);

            ad.ShowRewardedVideo();
            await dismissed.Task.WaitAsync(Wait);
            // The order shows the reward is held back until the dismiss: open and impression
            // arrive while showing, and the amount 5 rides on the dismiss callback.
            Assert.Equal(new[] { "open", "impression", "dismiss 5" }, events);
            Assert.Equal("ironsource", impression.MediationNetwork);
            Assert.Equal("RewardedVideo", impression.AdType);
        }
        finally
        {
            IronSource.RewardAmount = 1;
        }
    }

    /// <summary>The SDK may deliver a view's reward after its close: it goes to that view, not to the next one.</summary>
    [Fact]
    public void RewardArrivingAfterTheCloseIsReportedForItsOwnView()
    {
        var ad = AdAPI.Singleton;
        var dismissed = new List<int>();
        ad.OnRewardedDismiss = reward => dismissed.Add(reward);
        var adInfo = new Com.Ironsource.Mediationsdk.Adunit.Adapter.Utility.AdInfo();

        // First view: the close arrives before the reward, so the dismiss reports 0 and the late
        // reward of 5 is reported afterwards as its own entry.
        ad.OnAdOpened(adInfo);
        ad.OnAdClosed(adInfo);
        ad.OnAdRewarded(new Com.Ironsource.Mediationsdk.Model.Placement { RewardAmount = 5 }, adInfo);
        Assert.Equal(new[] { 0, 5 }, dismissed);

        // The second view gets no reward, so its close reports 0; the late 5 from the first view
        // was not carried over to it.
        ad.OnAdOpened(adInfo);
        ad.OnAdClosed(adInfo);
        Assert.Equal(new[] { 0, 5, 0 }, dismissed);
    }

    [Fact]
    public async Task OneSignalHandsOnIdsAndOpenedNotificationData()
    {
        var ids = new TaskCompletionSource<OneSignalUser>();
        Dictionary<string, object> opened = null;
        OneSignalHelper.OnIdsAvailable = user => ids.TrySetResult(user);
        OneSignalHelper.OnNotificationOpened = data => opened = data;

        OneSignalHelper.Init("app-id");
        var user = await ids.Task.WaitAsync(Wait);
        Assert.NotEmpty(user.UserID);
        Assert.NotEmpty(user.PushToken);

        var additionalData = new Dictionary<string, object> { ["pagePost"] = "12" };
        // The notification is opened through the OneSignal singleton; Assert.Same requires the
        // helper to hand on this very dictionary instance.
        Com.OneSignal.OneSignal.Current.OpenNotification(additionalData);
        Assert.Same(additionalData, opened);
    }

    [Fact]
    public async Task FacebookLoginSetsTokenAndReusesAnActiveOne()
    {
        FbHelper.Initialize(new Activity());
        // Logging out first clears any token left by an earlier test, so the first Login really
        // goes to the SDK.
        await FbHelper.LogOut();
        try
        {
            var first = await FbHelper.Login(new[] { "public_profile" }).WaitAsync(Wait);
            Assert.Equal(ResponseType.Success, first.Response);
            Assert.Null(first.Exception);
            Assert.NotEmpty(FbHelper.Token);
            Assert.Equal(AccessToken.CurrentAccessToken.Token, FbHelper.Token);
            // Only the requested public_profile permission is granted, so HasAccessTo is false for
            // user_friends.
            Assert.True(FbHelper.HasAccessTo("public_profile"));
            Assert.False(FbHelper.HasAccessTo("user_friends"));

            // A second login while the token is active does not ask the SDK, so the failure set up here never happens.
            var token = FbHelper.Token;
            LoginManager.NextResult = LoginManager.Outcome.Error;
            var second = await FbHelper.Login(new[] { "public_profile" }).WaitAsync(Wait);
            Assert.Equal(ResponseType.Success, second.Response);
            Assert.Equal(token, FbHelper.Token);
        }
        finally
        {
            // Put back to Success, or later logins in other tests would take the error outcome.
            LoginManager.NextResult = LoginManager.Outcome.Success;
            await FbHelper.LogOut();
        }
    }
}
