/*
 * Scanner states with implicit ordinals Initialize = 0, Running = 1 and Paused = 2, so a default
 * value reads as Initialize.
 */
namespace BarcodeScanner.Scanner
{
    
    public enum ScannerStatus
    {
        Initialize,
        Running,
        Paused
    }
}
