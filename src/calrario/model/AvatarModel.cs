/*
 * Maps one JSON avatar record onto public fields after the base JsonModel deserialization runs. A
 * null record returns early and leaves every field at its previous value.
 */
using velleza;
using velleza.binding;

namespace calrario.model
{
    public class AvatarModel : JsonModel
    {
        public string Path;
        public long Chip;
        public int AvatarId;
        public int Gender;
        public string Created;
        public int MinLevel;

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            Path = json.ToString("path");
            Chip = json.ToLong("chip");
            // The record's id key fills AvatarId; every other key maps to the field of the same
            // meaning.
            AvatarId = json.ToInt("id");
            Gender = json.ToInt("gender");
            Created = json.ToString("created");
            MinLevel = json.ToInt("minlevel");
        }
    }
}
