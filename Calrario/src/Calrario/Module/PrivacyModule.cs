/*
 * Gives a privacy screen its actions: a support email draft, legal-page links chosen by the static
 * CompanyId, and accepting the agreement through the server.
 */
using System;

using Velleza;

using Calrario;
using Calrario.Model;
using Calrario.Net;

namespace Calrario.Module
{
	public class PrivacyModule : UISprite, IBindingContext
	{
        public Action<Sprite2D> OnAgreementSuccess;
        public Binding Content = new Binding(null);

        /// <summary>
        /// Static and shared, so setting it once changes the links that every instance opens.
        /// </summary>
        public static Company CompanyId
        {
            get; set;
        } = Company.Wellevex;

        public void MailTo()
        {
            // The mail body starts with a run of encoded blank lines, then the player id, the game
            // name with spaces removed, the version and a fixed Android platform line. The view
            // intent is passed to the device layer.
            Device.OpenUrl($"mailto:support@{(CompanyId == Company.Wellevex ? "playhouse" : "brightside")}.example?body=%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0AMy%20Player%20Id:%20{GlobalModel.myId}%0D%0AGame:%20{GameInfo.Name.Replace(" ","")}%0D%0AVersion:%20{GameInfo.Version}%0D%0APlatform:%20ANDROID", "android.intent.action.VIEW");
        }

        public void RedirectToPrivacyPolicy()
        {
            // For the default company the page section follows the locale, with Turkish for "tr"
            // and English otherwise; the other company always gets a single fixed page.
            if (CompanyId == Company.Wellevex)
                Device.OpenUrl(Locale.Current == "tr" ? "http://playhouse.example/privacy/" : "http://playhouse.example/privacy/#en", "android.intent.action.VIEW");
            else
                Device.OpenUrl("http://brightside.example/privacy/#privacy", "android.intent.action.VIEW");
        }

        /// <summary>
        /// For Wellevex this link is a no-op; the page exists only for the other company.
        /// </summary>
        public void RedirectToCalOPPA()
        {
            if (CompanyId == Company.Wellevex)
                return;
            Device.OpenUrl("http://brightside.example/privacy/#ccpa", "android.intent.action.VIEW");
        }

        /// <summary>
        /// Also a no-op for Wellevex.
        /// </summary>
        public void RedirectToGDPR()
        {
            if (CompanyId == Company.Wellevex)
                return;
            Device.OpenUrl("http://brightside.example/privacy/#gdpr", "android.intent.action.VIEW");
        }

        public void RedirectToTermsOfService()
        {
            if (CompanyId == Company.Wellevex)
                Device.OpenUrl(Locale.Current == "tr" ? "http://playhouse.example/terms/" : "http://playhouse.example/terms/#en", "android.intent.action.VIEW");
            else
                Device.OpenUrl("http://brightside.example/privacy/#terms", "android.intent.action.VIEW");
        }

        public async void AcceptAgreement()
		{
			// Only a non-null, successful response fires the callback and starts the scene's
			// loaded animation; a failure does nothing.
			var response = await Api.AcceptAgreement<AgreementModel>();
			if (response != null && response.Success)
			{
				OnAgreementSuccess?.Invoke(this);
				Scene2D.currentScene.Animation = "Scene:Loaded";
			}
		}
	}
}
