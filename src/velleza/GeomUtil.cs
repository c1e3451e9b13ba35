/*
 * Declares an empty class with only a parameterless constructor.
 */
using OpenTK;

namespace velleza {
    public class GeomUtil
    {
        public GeomUtil()
        {
        }
    }
}
