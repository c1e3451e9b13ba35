/*
 * Pairs an offer id with an XML string for that offer.
 */
namespace Calrario.model
{
    public struct OfferXMLModel
    {
        public int OfferId;
        public string XML;
    }
}
