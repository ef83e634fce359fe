/*
 * Parses a referral code reply: the success flag, the error code and message as text, and the
 * player id with that player's referral code, each read from its own key.
 */
using Velleza;

namespace Calrario.Model
{
	public class ReferralCodeModel : JsonModel
	{
		public bool Success;
		public string ErrorCode;
		public string ErrorMessage;
		             
		public long PlayerId;
		public string ReferralCode;

		public override void Deserialize(object json)
		{
			if(json == null) { return; }
			base.Deserialize(json);
		  
			Success = json.ToBool("success");
			ErrorCode = json.ToString("code");
			ErrorMessage = json.ToString("msg");
			
			PlayerId = json.ToLong("playerId");
			ReferralCode = json.ToString("referralCode");
		}
	}
}
