/*
 * Holds the maximum number of simultaneous touch contacts, as one byte.
 */
namespace SelbeVio
{
    public class MaxContactsData
    {
        public byte MaxTouches;
    }

}
