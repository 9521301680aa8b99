/*
 * Contract for a scanner that combines an IParser, an IWebcam and ScannerSettings, reports its
 * ScannerStatus, and raises StatusChanged and OnReady. Scan takes a callback with two string
 * arguments, and Update, Stop and Destroy drive and end the scanner.
 */
using System;

namespace BarcodeScanner
{
    
    public interface IScanner
    {
        event EventHandler StatusChanged;
        event EventHandler OnReady;

        Scanner.ScannerStatus Status { get; }
        IParser Parser { get; }
        IWebcam Camera { get; }
        ScannerSettings Settings { get; }

        void Scan(Action<string,string> Callback);
        void Stop();
        void Update();
        void Destroy();
    } 
}
