/*
 * Reads a server reply carrying a success flag, an error code and message, and a target player's
 * id, avatar and name into public fields; null input is ignored.
 */
using velleza;

namespace calrario.model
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
            if (json == null)
                return;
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
