// Part of the vendor SDK stand-ins: how they deliver callbacks.
using System;

namespace Stubs.Sdk
{
    /// <summary>SDK callbacks arrive later on the UI thread (Application.SynchronizationContext) when it is set, else inline.</summary>
    static class UiThread
    {
        public static void Post(Action action)
        {
            var ui = Android.App.Application.SynchronizationContext;
            if (ui != null)
                ui.Post(_ => action(), null);
            else
                action();
        }
    }
}
