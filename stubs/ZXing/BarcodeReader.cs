// Stand-in for the non-generic BarcodeReader of ZXing.Net's Unity build: the netstandard package has only
// BarcodeReaderGeneric, which does the decoding.
namespace ZXing
{
	public class BarcodeReader : BarcodeReaderGeneric { }
}
