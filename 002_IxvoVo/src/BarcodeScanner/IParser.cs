/*
 * Contract for decoding one frame of Color32 pixels, given its width and height, into a
 * Parser.ParserResult.
 */
using UnityEngine;

namespace BarcodeScanner
{
    
    public interface IParser
    {
        Parser.ParserResult Decode(Color32[] colors, int width, int height);
    }
}
