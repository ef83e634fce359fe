/*
 * Parses the login reply: the session identity, the error details, and the game server host with a
 * main port and comma-separated alternative ports. It also reads the static and service hosts and
 * account flags such as privacy, ban duration and the data deletion request. Deserialize stores
 * the alternatives as raw text, and the GamePortAlternatives property splits that text each time
 * it is read.
 */
using System.Collections.Generic;
using System.Linq;
using Velleza;

namespace Calrario.Model
{
    public class LoginModel : JsonModel
    {
        public bool      Success = false;
        public string    ErrorMessage;
        public int       ErrorCode;
        public long      PlayerId;
        public string    SessionId;
        public string    DeviceKey;

        public string    GameHost;
        public string    GamePort;
        private string _gamePortAlternatives;

        /// <summary>
        /// Builds a new list on each read. If the raw text is null the split throws and an empty
        /// list comes back; "8001,8002" gives two entries, and an empty string gives one empty
        /// entry.
        /// </summary>
        public List<string> GamePortAlternatives
        {
            get
            {
                try
                {
                    return _gamePortAlternatives.Split(",").ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
        }

        public string   StaticHost;
        public string   CommonStaticHost;
        public string   ServiceHost;
        public bool     IsNew;
        [System.Obsolete("Will be deprecated")]
        public string    FbPubPerm;
        [System.Obsolete("Will be deprecated")]
        public int       FbLike;

        public int       AvailableVersion;
        public int       Privacy;
        public long      BanDuration   = 0;
        public bool      DataDeleteRequest;

        public override void Deserialize(object json) 
        {
            if (json == null) return;
            base.Deserialize(json);

            Success        = json.ToBool("success");
            ErrorMessage   = json.ToString("msg");
            ErrorCode      = json.ToInt("code");
            PlayerId       = json.ToLong("pid");
            SessionId      = json.ToString("psid");
            DeviceKey      = json.ToString("mbkey");

            GameHost       = json.ToString("gameHost");
            GamePort       = json.ToString("gamePort");
            _gamePortAlternatives  = json.ToString("gamePortAlternatives");
            StaticHost     = json.ToString("staticHost");
            CommonStaticHost = json.ToString("commonStaticHost");
            ServiceHost    = json.ToString("serviceHost");
            IsNew          = json.ToBool("isNew");
            FbPubPerm      = json.ToString("fbPubPerm");
            FbLike         = json.ToInt("fbLike");

            AvailableVersion = json.ToInt("version");
            // A missing privacy key defaults to 1, while a key that is present is read as it
            // stands.
            Privacy          = ((Dynamic)json).ContainsKey("privacy") ? json.ToInt("privacy") : 1;
            BanDuration      = json.ToLong("duration");
            DataDeleteRequest = json.ToBool("datadelreq");
        }       
    }    
}
