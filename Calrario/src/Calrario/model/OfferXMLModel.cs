/*
 * Pairs an offer id with its XML text as a plain value type.
 */
namespace Calrario.Model
{
    public struct OfferXMLModel
    {
        public int OfferId;
        public string XML;
    }
}
