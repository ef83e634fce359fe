using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Calrario.Model;
using Velleza;

namespace Calrario.Net
{
    /// <summary>
    /// The game's web API. Each call sends POST &lt;url&gt;/&lt;Method&gt; with its arguments as a JSON
    /// object and reads the JSON reply into the model asked for; it gives null (the type's default)
    /// when no reply comes or the reply cannot be read. Login goes to DefaultApiUrl, every other
    /// call to ApiUrl once a login has set it. A scheme-relative URL is sent with http:.
    /// </summary>
    public static class Api
    {
        static readonly HttpClient client = new HttpClient();

        public static string DefaultApiUrl;
        public static string ApiUrl;

        /// <summary>
        /// Set when the last call got an answer that is no JSON, as a filter's page would be.
        /// </summary>
        public static bool InternetFiltered { get; private set; }

        static string Url => ApiUrl ?? DefaultApiUrl;

        public static Task<LoginModel> Login(LoginType type, string storedDeviceKey, string deviceKey, string fbToken, string appleAuthCode)
        {
            return Call<LoginModel>(DefaultApiUrl, "Login", new Dynamic { { "type", type }, { "storedDeviceKey", storedDeviceKey }, { "deviceKey", deviceKey }, { "fbToken", fbToken }, { "appleAuthCode", appleAuthCode } });
        }

        public static Task<List<float>> GetBlockedPlayerIds() { return Call<List<float>>(Url, "GetBlockedPlayerIds"); }

        public static Task<T> GetEventDescriptions<T>() { return Call<T>(Url, "GetEventDescriptions"); }

        public static Task<T> LeaderBoard<T>() { return Call<T>(Url, "LeaderBoard"); }

        public static Task<List<InfoModel>> LeagueInfo() { return Call<List<InfoModel>>(Url, "LeagueInfo"); }

        /// <summary>
        /// listVersion -1 asks for the whole list.
        /// </summary>
        public static Task<LeagueModel> LeagueList(int listVersion)
        {
            return Call<LeagueModel>(Url, "LeagueList", new Dynamic { { "listVersion", listVersion } });
        }

        public static Task<T> Product<T>() { return Call<T>(Url, "Product"); }

        /// <summary>
        /// The agreement layout as XML, or "-1" when there is none to show.
        /// </summary>
        public static async Task<object> ShowAgreement() { return await Post(Url, "ShowAgreement", null); }

        public static Task<T> AcceptAgreement<T>() { return Call<T>(Url, "AcceptAgreement"); }

        public static Task<List<AvatarModel>> Avatar() { return Call<List<AvatarModel>>(Url, "Avatar"); }

        public static Task<StartTransactionModel> StartTransaction(string productId, int playerId, string source, long amount)
        {
            return Call<StartTransactionModel>(Url, "StartTransaction", new Dynamic { { "productId", productId }, { "playerId", playerId }, { "source", source }, { "amount", amount } });
        }

        /// <summary>
        /// code 0 for a completed purchase, 2 to close a transaction that has no store purchase,
        /// else the store's code for a cancelled one.
        /// </summary>
        public static Task<EndTransactionModel> EndTransaction(string receipt, int playerId, long transactionId, int code = 0, long amount = 0)
        {
            return Call<EndTransactionModel>(Url, "EndTransaction", new Dynamic { { "receipt", receipt }, { "playerId", playerId }, { "transactionId", transactionId }, { "code", code }, { "amount", amount } });
        }

        /// <summary>
        /// friendId 0 is the support channel.
        /// </summary>
        public static Task<List<MessageModel>> FetchFriendMessages(long friendId)
        {
            return Call<List<MessageModel>>(Url, "FetchFriendMessages", new Dynamic { { "friendId", friendId } });
        }

        /// <summary>
        /// action is one of MessageModel's ACTION_ codes.
        /// </summary>
        public static Task<T> Message<T>(int playerId, string action, string text = null, long target = 0)
        {
            return Call<T>(Url, "Message", new Dynamic { { "playerId", playerId }, { "action", action }, { "text", text }, { "target", target } });
        }

        public static Task Contact(int playerId, string mail, string message, int type)
        {
            return Post(Url, "Contact", new Dynamic { { "playerId", playerId }, { "mail", mail }, { "message", message }, { "type", type } });
        }

        /// <summary>
        /// The offer layout as XML, or "-1".
        /// </summary>
        public static Task<string> ShowOffer(int offerId) { return Post(Url, "ShowOffer", new Dynamic { { "offerId", offerId } }); }

        public static Task<List<OfferListModel>> OfferList() { return Call<List<OfferListModel>>(Url, "OfferList"); }

        public static Task<T> ReferralCode<T>() { return Call<T>(Url, "ReferralCode"); }

        public static Task<T> InviteCode<T>(string code) { return Call<T>(Url, "InviteCode", new Dynamic { { "code", code } }); }

        public static Task<List<GiftModel>> Gift() { return Call<List<GiftModel>>(Url, "Gift"); }

        public static Task NotifyClick(int playerId, string uniqueId)
        {
            return Post(Url, "NotifyClick", new Dynamic { { "playerId", playerId }, { "uniqueId", uniqueId } });
        }

        public static Task PagePostClick(int playerId, string pagePostId)
        {
            return Post(Url, "PagePostClick", new Dynamic { { "playerId", playerId }, { "pagePostId", pagePostId } });
        }

        public static Task<Ask2RateModel> Ask2Rate(long playerId) { return Call<Ask2RateModel>(Url, "Ask2Rate", new Dynamic { { "playerId", playerId } }); }

        public static Task Rate() { return Post(Url, "Rate", null); }

        public static Task Error(int playerId, string type, Dynamic data)
        {
            return Post(Url, "Error", new Dynamic { { "playerId", playerId }, { "type", type }, { "data", data } });
        }

        static async Task<T> Call<T>(string url, string method, Dynamic args = null)
        {
            string text = await Post(url, method, args);
            if (text == null) return default;
            try
            {
                return JsonModel.Deserialize<T>(Json.parse(text));
            }
            catch (Exception)
            {
                InternetFiltered = true;
                return default;
            }
        }

        /// <summary>
        /// The reply's text, or null when the request fails or the reply is no success.
        /// </summary>
        static async Task<string> Post(string url, string method, Dynamic args)
        {
            InternetFiltered = false;
            try
            {
                var content = new StringContent(Json.stringify(args ?? new Dynamic()), Encoding.UTF8, "application/json");
                var reply = await client.PostAsync((url.StartsWith("//") ? "http:" + url : url) + "/" + method, content);
                return reply.IsSuccessStatusCode ? await reply.Content.ReadAsStringAsync() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
