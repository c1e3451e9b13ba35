using velleza;

namespace calrario.model
{
    public class AdModel
    {
        private static Map<string, AdModel> _adMap = new Map<string, AdModel>();

        public string Text;
        public long Amount;

        public static AdModel Get(string id)
        {
            return _adMap[id];
        }
    }
}
