/*
 * Turns a login response object into typed fields. These cover the outcome (success flag, message,
 * code), the player and session identity, the server hosts and port settings, and account flags.
 * Deserialize returns early on null input, so a null response leaves every field at its prior
 * value. Otherwise the base JsonModel runs first, and then each field is read from its wire key.
 */
using System;
using velleza;

namespace calrario.model
{
    public class LoginModel : JsonModel
    {
        public bool Success;
		public string ErrorMessage;
		public int ErrorCode;

        public long PlayerId;
        public string SessionId;
        public string DeviceKey;  // it may not exist

        public string GameHost;
        public string GamePort;  // old name: MatriksPort, NOTUS
        public string GamePortAlternatives; 
        public string StaticHost;
        public string CommonStaticHost;
        public string ServiceHost;

        public bool IsNew;

		[Obsolete("Will be deprecated")]
		public string FbPubPerm;
		[Obsolete("Will be deprecated")]
		public int FbLike;
        public int AvailableVersion;
        public int Privacy;

		public override void Deserialize (object json)
		{
            if (json == null)
                return;

            // The base deserialization runs before any field is assigned, so the assignments below
            // are applied after whatever it does.
            base.Deserialize (json);

            Success = json.ToBool("success");
            ErrorMessage = json.ToString("msg");
            ErrorCode = json.ToInt("code");

            PlayerId = json.ToLong ("pid");
            SessionId = json.ToString ("psid");
            DeviceKey = json.ToString ("mbkey");

            GameHost = json.ToString("gameHost");
            GamePort = json.ToString("gamePort");
            GamePortAlternatives = json.ToString("gamePortAlternatives");
            StaticHost = json.ToString("staticHost");
            CommonStaticHost =  json.ToString("commonStaticHost");
            ServiceHost = json.ToString("serviceHost");

            IsNew = json.ToBool ("isNew");
            FbPubPerm = json.ToString("fbPubPerm");
            FbLike = json.ToInt("fbLike");
            AvailableVersion = json.ToInt("version");

            // The Dynamic cast means json must be a Dynamic at this point. A response without a
            // "privacy" key gives Privacy = 1, not the value ToInt would produce for an absent
            // key.
            Privacy = ((Dynamic)json).ContainsKey("privacy") ? json.ToInt("privacy") : 1;
		}
    }
}
