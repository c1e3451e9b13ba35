/*
 * Maps one radio station JSON record onto public fields, keeping the numeric id and the text
 * "radioid" value separately; null input is ignored.
 */
using velleza;

namespace calrario.model
{
    public class RadioModel : JsonModel
    {
        public int RadioId;
        public string RadioType;
        public string Rtmp;
        public string RadioFile;
        public string RadioName;
        public string RadioIdByText;

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            RadioId = json.ToInt("id");
            RadioType = json.ToString("type");
            Rtmp = json.ToString("rtmp");
            RadioFile = json.ToString("file");
            RadioName = json.ToString("name");
            RadioIdByText = json.ToString("radioid");
        }
    }
}
