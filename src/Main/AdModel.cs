using System.Collections.Generic;

namespace calrario.model
{
    public class AdModel
    {
        private static Dictionary<string, AdModel> _adMap = new Dictionary<string, AdModel>();

        public string Text;
        public long Amount;

        public static AdModel Get(string id)
        {
            AdModel result;
            if (_adMap.TryGetValue(id, out result))
            {
                return result;
            }
            return null;
        }
    }
}
