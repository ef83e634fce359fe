/*
 * Sends a contact form built from the mail and message bindings. A successful send also saves the
 * mail in preferences and clears the message. OnSuccess or OnError reports the outcome.
 * IsValidEmail checks an address against a fixed pattern.
 */
using System;
using Calrario.Model;
using Calrario.Net;
using Velleza;
using System.Text.RegularExpressions;

namespace Calrario.Module
{
	public class ContactUsModule : Group2D, IBindingContext
	{

		public Binding Mail = new Binding();
		public Binding Message = new Binding("");
		public Action<Sprite2D> OnSuccess;
		public Action<Sprite2D> OnError;
		public void SendContactForm()
		{
			// Only a null value fails this check; an empty message still passes.
			if (Mail.Value?.ToString() != null && Message.Value?.ToString() != null)
            {
				Api.Contact(GlobalModel.myId, Mail.Value.ToString(), Message.Value.ToString(), 3);
				UserPreferences.UserMail = Mail.Value.ToString();
				Message.Value = "";
				OnSuccess?.Invoke (this);
			} 
			else
            {
				OnError?.Invoke (this);
            }
		}

		/// <summary>
		/// Local part of letters, digits and listed symbols, then @, then dot-separated labels of 1
		/// to 63 characters that don't start or end with a hyphen.
		/// </summary>
		Regex _validEmailRegex = new Regex(@"^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$", 
		RegexOptions.IgnoreCase);

		public bool IsValidEmail(string email)
        {
			return email != null && _validEmailRegex.IsMatch(email);
        }
	}



}
