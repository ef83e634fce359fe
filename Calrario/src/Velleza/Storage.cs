namespace Velleza
{
    /// <summary>
    /// Key/value store kept on the device through the app's shared preferences, so values outlive
    /// the run. Each value is kept as JSON text.
    /// </summary>
    public static class Storage
    {
        static Android.Content.ISharedPreferences Preferences
        {
            get { return Android.App.Application.Context.GetSharedPreferences("vellezaPrefs", Android.Content.FileCreationMode.Private); }
        }

        /// <summary>
        /// A key never saved, or deleted, gives defaultValue; a stored value is converted to T the
        /// way JsonModel.Deserialize&lt;T&gt; does.
        /// </summary>
        public static T Load<T>(string key, T defaultValue = default)
        {
            var text = Preferences.GetString(key, null);
            return text == null ? defaultValue : Json.parse<T>(text);
        }

        public static void Save(string key, object value)
        {
            Preferences.Edit().PutString(key, Json.stringify(value)).Commit();
        }

        public static void Delete(string key)
        {
            Preferences.Edit().Remove(key).Commit();
        }
    }
}
