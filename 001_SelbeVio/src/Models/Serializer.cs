namespace SelbeVio.Models.Serializer
{
}
