/*
 * Empty class holding only a parameterless constructor.
 */
namespace Velleza
{
    public class GeomUtil
    {
        public GeomUtil()
        {
        }
    }
}
