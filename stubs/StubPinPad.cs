// Stand-in for a pinpad device's driver: there is no pinpad hardware here, so this driver has no
// card reader and no display. It lets UniversalPinPad's own code (the OnLogMessage event) run.
using System;
using System.Linq;
using PinPad.Common;

namespace PinPad.Stubs
{
    public class StubPinPad : UniversalPinPad
    {
        bool DebugMode = false;

        public override bool Open(string PortName, string PortBaudRate, string PortDataBits, string PortParity, string PortStopBits)
        {
            return true;
        }

        public override bool Close()
        {
            return true;
        }

        public override bool Reset()
        {
            return true;
        }

        public override PinPadProcessStatus ProcessCard(ref PinpadDataClass PinPadData)
        {
            return PinPadProcessStatus.NoCardData;
        }

        public override PinPadProcessStatus ProcessEMV(ref PinpadDataClass PinPadData, double Amount, double CashBackAmount, TransactionType TransType, int AcquirerRecord, int IssuerRecord, string CurrencyCode)
        {
            return PinPadProcessStatus.NoCardData;
        }

        public override PinPadProcessStatus GetEMVCardData(ref PinpadDataClass PinPadData, int TerminalDecisionValue)
        {
            return PinPadProcessStatus.NoCardData;
        }

        public override PinPadProcessStatus CompleteEMVTransaction(ref PinpadDataClass PinPadData, int Host_Decision)
        {
            return PinPadProcessStatus.NoCardData;
        }

        // The display is stood in for by the log event: the text shown is raised as a log message.
        public override bool SetIdlePrompt(string MessageLine1, string MessageLine2 = null, string MessageLine3 = null, string MessageLine4 = null, string MessageLine5 = null)
        {
            string[] lines = { MessageLine1, MessageLine2, MessageLine3, MessageLine4, MessageLine5 };
            return ShowMessage(String.Join("\n", lines.Where(line => line != null)));
        }

        public override bool ShowMessage(string Message)
        {
            LogMessage(this, new DebugLogEventArgs(Message, 'I'));
            return true;
        }

        // The stand-in never fails, so there is no last error to hand back.
        public override bool GetError(ref string ErrorCode, ref string ErrorMessage)
        {
            ErrorCode = "";
            ErrorMessage = "";
            return true;
        }

        public override PinPadProcessStatus GetEMVDebugData(ref PinpadDataClass PinPadData)
        {
            return PinPadProcessStatus.NoCardData;
        }

        public override bool SetDebugMode(bool DebugEnabled)
        {
            DebugMode = DebugEnabled;
            return true;
        }
    }
}
