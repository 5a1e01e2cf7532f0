// The device shell imports SelbeVio.Models.Serializer. The device library's settings and media
// files are read and written with XmlSerializer through SelbeVio.Helpers.XmlHelper, so this
// namespace holds no types of its own.
namespace SelbeVio.Models.Serializer
{
}
