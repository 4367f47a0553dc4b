/*
 * Defines the abstract base class a pin pad driver derives from: subclasses implement opening the
 * port, reading a card, the EMV steps, prompts, error retrieval and debug mode. The base class
 * supplies only a debug log event and the status and decision constants those methods exchange.
 * Every card method takes a PinpadDataClass by ref and returns a PinPadProcessStatus.
 * GetEMVCardData takes an int matching TerminalDecision, and CompleteEMVTransaction takes one
 * matching HostDecision.
 */
using PinPad.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PinPad.Common
{
    public abstract class UniversalPinPad
    {
        /// <summary>
        /// Carries one log line and a one-character type code; the setters are internal, so code
        /// outside this assembly can read the values but not change them after construction.
        /// </summary>
        public class DebugLogEventArgs : System.EventArgs
        {
            string _LogMessage;
            char _MessageType;

            public string LogMessage
            {
                get
                {
                    return this._LogMessage;
                }

                internal set
                {
                    this._LogMessage = value;
                }
            }

            public char MessageType
            {
                get
                {
                    return this._MessageType;
                }

                internal set
                {
                    this._MessageType = value;
                }
            }

            public DebugLogEventArgs(string logmessage, char messagetype)
            {
                this.LogMessage = logmessage;
                this.MessageType = messagetype;
            }
        }

        public delegate void LogMessageEventHandler(object sender, DebugLogEventArgs data);
        LogMessageEventHandler LogMessageEvent;

        /// <summary>
        /// The sender argument is ignored: handlers always get this instance as sender. Copying the
        /// field into a local first means a handler removed on another thread between the null
        /// check and the call can't cause a null invocation.
        /// </summary>
        protected void LogMessage(object sender, DebugLogEventArgs data)
        {
            LogMessageEventHandler handler = this.LogMessageEvent;
            if (handler != null)
                handler(this, data);
        }

        /// <summary>
        /// Custom accessors replace the field without a lock. Each pass builds a new delegate from
        /// a snapshot and installs it only if the field still equals that snapshot; if another
        /// thread changed it meanwhile, CompareExchange returns the newer value and the loop
        /// retries from it, so concurrent subscriptions are not lost.
        /// </summary>
        public event LogMessageEventHandler OnLogMessage
        {
            add
            {
                LogMessageEventHandler handler = this.LogMessageEvent;
                LogMessageEventHandler expected;
                do
                {
                    expected = handler;
                    LogMessageEventHandler updated = (LogMessageEventHandler)System.Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<LogMessageEventHandler>(ref this.LogMessageEvent, updated, expected);
                }
                while ((object)handler != (object)expected);
            }
            remove
            {
                LogMessageEventHandler handler = this.LogMessageEvent;
                LogMessageEventHandler expected;
                do
                {
                    expected = handler;
                    // If value is not subscribed, Remove returns the same delegate and the
                    // exchange writes back an unchanged field.
                    LogMessageEventHandler updated = (LogMessageEventHandler)System.Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<LogMessageEventHandler>(ref this.LogMessageEvent, updated, expected);
                }
                while ((object)handler != (object)expected);
            }
        }

        public enum TransactionType : int { Credit=0, Debit=1 };

        public static class MSRStatus
        {
            public const int Activate = 0x00;
            public const int DeActivate = 0x01;
        }


        /// <summary>
        /// Signature_Required and OnlinePIN_Required both equal 0x01, so a value of 1 matches
        /// either name.
        /// </summary>
        public static class SignatureFlag
        {
            public const int Signature_NotRequired = 0x00;
            public const int Signature_Required = 0x01;

            public const int OnlinePIN_Required = 0x01;

        }

        public static class TerminalDecision
        {
            public const int NoDecision = 0x00;
            public const int Forced_Online = 0x01;
            public const int Forced_Decline = 0x02;
        }

        public static class HostDecision
        {
            public const int Host_Authorized = 0x00;
            public const int Host_Declined = 0x01;
            public const int Failed_to_Connect = 0x02;

            public const int Referral_Authorized = 0x03;
            public const int Referral_Declined = 0x04;
        }

        /// <summary>
        /// The codes run from 0x00 to 0x0E with no gaps or repeats; the *_OK members report which
        /// read path succeeded (EMV, fallback or magnetic stripe).
        /// </summary>
        public enum PinPadProcessStatus : int 
        {
            None = 0x00,
            NoCardData = 0x01,
            GeneralError = 0x02,
            EMV_OK = 0x03,
	        FallBack_OK = 0x04,
            MSR_OK = 0x05,
            EMV_InvalidICCPin = 0x06,
            Invalid_OnlinePin = 0x07,
            InvalidAmount = 0x08,
            UseICCReader = 0x09,
            Z1OffLineDeclined = 0x0A,
            Z3UnableToGoOnlineOffLineDecline = 0x0B,
            Z4OnlineDecline = 0x0C,
            A4NotAcceptedApplication = 0x0D,
            UserCancelled = 0x0E
        }

        public static class AuthenticationStatus
        {
            public const int Success = 0x00;
            public const int CAPK_NotFound = 0x01;
            public const int CAPK_CheckSumFailure = 0x02;
            public const int CAPK_CheckSumAbsent = 0x03;
            public const int SDA_Failed = 0x04;
            public const int DDA_Failed = 0x05;
        }

        /// <summary>
        /// Every port setting arrives as a string, and parsing it is left to the subclass.
        /// </summary>
        public abstract bool Open(string PortName, string PortBaudRate, string PortDataBits, string PortParity, string PortStopBits);
        public abstract bool Close();
        public abstract bool Reset();
        /// <summary>
        /// Passing the data object by ref lets an implementation fill its fields or replace it
        /// outright.
        /// </summary>
        public abstract PinPadProcessStatus ProcessCard( ref PinpadDataClass PinPadData );
        public abstract PinPadProcessStatus ProcessEMV(ref PinpadDataClass PinPadData, double Amount, double CashBackAmount, TransactionType TransType, int AcquirerRecord, int IssuerRecord,  string CurrencyCode);
        public abstract PinPadProcessStatus GetEMVCardData(ref PinpadDataClass PinPadData, int TerminalDecisionValue);
        public abstract PinPadProcessStatus CompleteEMVTransaction(ref PinpadDataClass PinPadData, int Host_Decision);
        /// <summary>
        /// Only the first line is required; the other four default to null when omitted.
        /// </summary>
        public abstract bool SetIdlePrompt(string MessageLine1, string MessageLine2 = null, string MessageLine3 = null, string MessageLine4 = null, string MessageLine5 = null);
        public abstract bool ShowMessage(string Message);

        //Get the last error, this gives error code from PinPad library
        public abstract bool GetError(ref string ErrorCode, ref string ErrorMessage);

        public abstract PinPadProcessStatus GetEMVDebugData(ref PinpadDataClass PinPadData);
        public abstract bool SetDebugMode(bool DebugEnabled);
    }
}
