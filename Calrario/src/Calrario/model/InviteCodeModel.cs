/*
 * Parses the reply to an invite code request: the success flag, the error code and message, and
 * the target player's id, avatar number and name, each read from its own JSON key.
 */
using Velleza;

namespace Calrario.Model
{
	public class InviteCodeModel : JsonModel
	{
		public bool Success;
		public string ErrorCode;
		public string ErrorMessage;
		 
		public int TargetId;
		public long Avatar;
		public string Nick;

		public override void Deserialize(object json)
		{
			if(json == null) { return; }
			base.Deserialize(json);
		  
			Success = json.ToBool("success");
			ErrorCode = json.ToString("code");
			ErrorMessage = json.ToString("msg");
			
			TargetId = json.ToInt("targetId");
			Avatar = json.ToLong("avatar");
       		Nick = json.ToString("name");
		}
	}
}
