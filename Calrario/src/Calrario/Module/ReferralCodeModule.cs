/*
 * Init loads the player's referral code, from GlobalModel or from the API, into bindings next to
 * the referral bonus. The code can be copied to the clipboard or shared. ReedemCode normalizes the
 * entered code and sends it to the API. On success it connects the two players, adds the friend
 * and fires OnReedemSuccess. A failure sets ErrorCode.
 */
using System;
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Velleza.ShareAbstracts;

namespace Calrario.Module
{
	public class ReferralCodeModule : UISprite, IBindingContext
	{

		public Binding MyReferralCode = new Binding();
		public Binding ReferralBonus = new Binding();
		public int ErrorCode;
		public Action<Sprite2D> OnReedemError;
		public Action<Sprite2D> OnReedemSuccess;

		private string _myReferralCode;

		public override void Init()
		{
			GetMyCode ();
		}

		async void GetMyCode()
		{
			// The API is called only when GlobalModel.myReferral is null.
			_myReferralCode = GlobalModel.myReferral ?? (await Api.ReferralCode<ReferralCodeModel>()).ReferralCode;
			MyReferralCode.Value = _myReferralCode;
			ReferralBonus.Value = GlobalModel.myReferralBonus;
		}

		public void CopyToClipboard()
        {
			Device.Clipboard = _myReferralCode;
        }

		public async void ShareCode(string title, string text, string appId)
		{
			// Title and text pass through unchanged, and appId is appended to a fixed store
			// address.
			await Share.ShareText(new ShareMessage
			{
				Title = title,
				Text = text,
				Url = "https://play.google.com/store/apps/details?id=" + appId
			});
		}

		public async void ReedemCode(string code)
        {
			if (code == null)
				return;
			// Upper-cased, then trimmed, so a whitespace-only code becomes empty and is ignored.
			code = code.ToUpper().Trim();

			if (code != string.Empty)
			{
				try
				{
					var reedemedCode = await Api.InviteCode<InviteCodeModel>(code);
					if (reedemedCode.Success)
					{
						SocialNetwork.ConnectingPlayers((int)RELATION_OPCODES.ACCEPTREQUEST, reedemedCode.TargetId);
						GlobalModel.socialModel.TryAddFriend(new Dynamic() { ["id"] = reedemedCode.TargetId, ["name"] = reedemedCode.Nick, ["avatar"] = reedemedCode.Avatar, ["rel"] = 1 });
						ErrorCode = 0;
						OnReedemSuccess?.Invoke(this);
					} 
					else
					{
						// The server's error code is converted to int, and a value of 0 or below
						// fires no event.
						ErrorCode = reedemedCode.ErrorCode.ToInt();
					}

					// A success clears the code of an earlier failure.
					if (ErrorCode > 0)
					{
						OnReedemError?.Invoke(this);
					}
				}
				catch (Exception ex)
				{
					// Exceptions from the API or friend handling are only logged: no event fires
					// and ErrorCode is unchanged.
					Analytics.Singleton.LogError(ex);
				}

			}
		}
	}
}
