using System;
using PinPad.Common;
using PinPad.Stubs;
using Pinpad.CommonLib;

namespace PinPad.Example
{
    // Reads EMV tags as name=value lines from standard input, prints them as TLV hex with the
    // decoded TVR (tag 95) and TSI (tag 9B), then shows a message on a pinpad and prints the log
    // message its handler receives.
    class Program
    {
        static void Main()
        {
            PinpadDataClass data = new PinpadDataClass();
            data.EMVTags.LoadFromTLVCRLF(Console.In.ReadToEnd());
            data.TVR = data.EMVTags.GetTagValue("95");
            data.TSI = data.EMVTags.GetTagValue("9B");

            Console.WriteLine("TLV: " + data.EMVTags.GetTLVHex());
            PrintLines("TVR", EMVDecoder.GetInstance().DecodeTVR(data.TVR));
            PrintLines("TSI", EMVDecoder.GetInstance().DecodeTSI(data.TSI));

            StubPinPad pinpad = new StubPinPad();
            pinpad.OnLogMessage += (sender, args) =>
                Console.WriteLine("Log [" + args.MessageType + "] " + args.LogMessage + " (sender is the pinpad: " + (sender == pinpad) + ")");
            pinpad.ShowMessage("Remove card");
        }

        static void PrintLines(string title, string[] lines)
        {
            if (lines == null)
                return;
            foreach (string line in lines)
                Console.WriteLine(title + ": " + line);
        }
    }
}
