/*
 * Checks how the EMV decoder turns TVR and TSI hex into text: one line per set bit, in byte order
 * and high bit first, in a long or short wording chosen by the second argument. It also checks the
 * fallback line for a bit with no entry, null for empty input and an exception for a non-hex pair.
 */
using System;
using Pinpad.CommonLib;
using Xunit;

namespace PinPad.Tests
{
    public class EMVDecoderTests
    {
        [Fact]
        public void TVRDecodesLongAndShortLinesInByteAndBitOrder()
        {
            EMVDecoder decoder = EMVDecoder.GetInstance();
            // Byte 3 is 0x24, binary 00100100, so bits 6 and 3 each give a line, highest first;
            // the zero bytes 2 and 5 add nothing.
            Assert.Equal(new[]
            {
                "Byte 1 (80), Bit 8 >> Offline data authentication was not performed",
                "Byte 3 (24), Bit 6 >> PIN Try Limit exceeded",
                "Byte 3 (24), Bit 3 >> Online PIN entered",
                "Byte 4 (80), Bit 8 >> Transaction exceeds floor limit",
            }, decoder.DecodeTVR("8000248000"));
            Assert.Equal(new[]
            {
                "B1 b8>Offline data auth not performed",
                "B3 b6>PIN Try Limit exceeded",
                "B3 b3>Online PIN entered",
                "B4 b8>Tran exceeds floor limit",
            }, decoder.DecodeTVR("8000248000", true));
            // An all-zero TVR gives an empty array, not null; only an empty string gives null.
            Assert.Empty(decoder.DecodeTVR("0000000000"));
        }

        [Fact]
        public void TSIDecodesLongAndShortLines()
        {
            EMVDecoder decoder = EMVDecoder.GetInstance();
            // 0xE8 is 11101000, so byte 1 yields bits 8, 7, 6 and 4.
            Assert.Equal(new[]
            {
                "Byte 1 (E8), Bit 8 >> Offline data authentication was performed",
                "Byte 1 (E8), Bit 7 >> Cardholder verification was performed",
                "Byte 1 (E8), Bit 6 >> Card risk management was performed",
                "Byte 1 (E8), Bit 4 >> Terminal risk management was performed",
            }, decoder.DecodeTSI("E800"));
            Assert.Equal(new[] { "B1 b7>CH verification performed" }, decoder.DecodeTSI("4000", true));
        }

        [Fact]
        public void BitPastTheTableGivesTheFallbackLine()
        {
            string[] lines = EMVDecoder.GetInstance().DecodeTSI("000001", true);
            // The fallback line uses the long wording even though the short form was asked for.
            Assert.Equal(new[] { "Byte 3 (01), Bit 1 >> La definición del mensaje para la combinación del byte 3 y bit 1 no se encontró." }, lines);
        }

        [Fact]
        public void EmptyGivesNullAndNonHexThrowsNamingThePair()
        {
            EMVDecoder decoder = EMVDecoder.GetInstance();
            Assert.Null(decoder.DecodeTVR(""));
            // "80G0" splits into the pairs 80 and G0, and the message must name the bad pair in
            // brackets.
            Exception error = Assert.Throws<Exception>(() => decoder.DecodeTVR("80G0"));
            Assert.Contains("[G0]", error.Message);
        }
    }
}
