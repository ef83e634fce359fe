/*
 * Chat message data read from JSON, with action code constants. Sender is a dynamic map whose "id"
 * entry backs SenderId, and DaysAgo and HourMin format the UTC date, returning empty text when it
 * is absent.
 */
using Velleza.Util;
using Velleza;
using Calrario.Net;

namespace Calrario.Model
{
	public class MessageModel : JsonModel
	{
		public const string ACTION_SEND = "nm";
		public const string ACTION_FETCH = "mb";
		public const string ACTION_FETCHSYSTEM = "sm";
		public const string ACTION_UNREAD = "uc";
		public const string ACTION_LIST = "bd";
		public const string ACTION_DELETE = "dc";
		public string Date;
		public string UtcDate;
		public Dynamic Sender;
		public int Unread;
		public long MessageId;
		public string Text;
		public long SenderId 
		{
			get
			{
				return Sender.ToLong("id");
			}
			// Creates the Sender map on first set so that the id can be stored.
			set
			{
				if (Sender == null)
					Sender = new Dynamic();
				Sender["id"] = value;
			}
		}
		public bool IsDateRow
		{
			get;
			set;
		}

		/// <summary>
		/// Uses no state of this instance; builds a message from the local player with the given
		/// text, leaving the date, message id and unread fields at their defaults.
		/// </summary>
		public MessageModel GetNewSentMessage(string text)
		{
			MessageModel newMessage = new MessageModel();
			newMessage.Sender = new Dynamic
			{
				{ "id",GlobalModel.myId }
			};
			newMessage.Text = text;
			return newMessage;
		}

		public string DaysAgo
		{
			get
			{
				if (UtcDate == null) return "";
				return Format.DaysAgo(UtcDate);
			}
		}

		public string HourMin
		{
			get
			{
				if (UtcDate == null) return "";
				return Format.HourMin(UtcDate);
			}
		}
		
		public override void Deserialize(object json)
		{
			if (json == null)
				return;
			base.Deserialize(json);
			Date = json.ToString("date");
			UtcDate = json.ToString("utcdate");
			Sender = json.ToDynamic("sender");
			Unread = json.ToInt("unread");
			MessageId = json.ToLong("mid");
			Text = json.ToString("text");
		}
	}
}
