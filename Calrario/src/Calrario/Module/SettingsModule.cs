/*
 * Binds user preferences, notification state and locale for a settings layout, and opens the
 * device's app settings.
 */
using Velleza;

namespace Calrario.Module
{
    public class SettingsModule : Group2D
    {
        public Binding UserPreferences = new Binding(typeof(Model.UserPreferences));
        public Binding IsNotificationActive = new Binding();
        public Binding Locale = new Binding(typeof(Locale));

public void GoToNotifications() {
    Device.OpenAppSettings();
}

public void FullScreen() {

}

    }
}
