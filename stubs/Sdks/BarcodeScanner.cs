// Stand-in for the BarcodeScanner asset's parser result and scanner settings; its interfaces and status are in
// 002_IxvoVo/src/BarcodeScanner.
namespace BarcodeScanner
{
    public class ScannerSettings { }
}

namespace BarcodeScanner.Parser
{
    public class ParserResult { }
}
