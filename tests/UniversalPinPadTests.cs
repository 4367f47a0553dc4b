/*
 * Checks that the log event reaches a subscribed handler with the pinpad itself as sender and
 * stops once the handler is removed. It also checks that showing text with no handler attached
 * still returns true.
 */
using System.Collections.Generic;
using PinPad.Common;
using PinPad.Stubs;
using Xunit;

namespace PinPad.Tests
{
    public class UniversalPinPadTests
    {
        [Fact]
        public void LogHandlerReceivesShownTextUntilRemoved()
        {
            StubPinPad pinpad = new StubPinPad();
            List<string> received = new List<string>();
            UniversalPinPad.LogMessageEventHandler handler = (sender, data) =>
            {
                Assert.Same(pinpad, sender);
                received.Add(data.LogMessage);
            };

            pinpad.OnLogMessage += handler;
            pinpad.ShowMessage("Insert card");
            pinpad.OnLogMessage -= handler;
            // Shown after the handler is removed, so this text must not reach the received list.
            pinpad.ShowMessage("Remove card");

            Assert.Equal(new[] { "Insert card" }, received);
        }

        [Fact]
        public void ShowingAMessageWithNoHandlerDoesNotThrow()
        {
            Assert.True(new StubPinPad().ShowMessage("Approved"));
        }
    }
}
