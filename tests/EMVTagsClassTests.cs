/*
 * Checks the EMV tag store: setting, reading, removing and clearing tags by name, writing and
 * reading them as name=value lines, and building the binary TLV form. Its length field is the
 * value's byte count, written in a multi-byte form for values of 200 and 300 bytes.
 */
using PinPad.Common;
using Xunit;

namespace PinPad.Tests
{
    public class EMVTagsClassTests
    {
        [Fact]
        public void TagStoreSetsGetsRemovesAndClears()
        {
            EMVTagsClass tags = new EMVTagsClass();
            Assert.True(tags.SetTag("9F02", "000000000500"));
            // Setting a tag that already exists still returns true and replaces the value.
            Assert.True(tags.SetTag("9F02", "000000001000"));

            string value = "old";
            Assert.True(tags.GetTag("9F02", ref value));
            Assert.Equal("000000001000", value);
            // A missing tag returns false and resets the ref value to "" rather than leaving
            // "old".
            Assert.False(tags.GetTag("5F2A", ref value));
            Assert.Equal("", value);
            Assert.Equal("", tags.GetTagValue("5F2A"));

            Assert.True(tags.RemoveTag("9F02"));
            Assert.False(tags.RemoveTag("9F02"));

            tags.SetTag("95", "8000048000");
            Assert.True(tags.Clear());
            Assert.Empty(tags.AllTags);
        }

        [Fact]
        public void NameValueLinesAreWrittenAndReadBack()
        {
            EMVTagsClass tags = new EMVTagsClass();
            tags.SetTag("95", "8000048000");
            tags.SetTag("9B", "E800");
            tags.SetTag("5F20", "");
            // The empty-valued 5F20 is left out, and each line ends with a bare \n.
            Assert.Equal("95=8000048000\n9B=E800\n", tags.GetTLVCRLF());

            EMVTagsClass copy = new EMVTagsClass();
            copy.SetTag("OLD", "01");
            // Loading replaces what was there: OLD is gone and only the two loaded tags remain.
            copy.LoadFromTLVCRLF(tags.GetTLVCRLF());
            Assert.Equal(2, copy.AllTags.Count);
            Assert.Equal("8000048000", copy.GetTagValue("95"));
            Assert.Equal("E800", copy.GetTagValue("9B"));

            // Lines ending in \r\n load to the same values as lines ending in \n.
            copy.LoadFromTLVCRLF("95=8000048000\r\n9B=E800\r\n");
            Assert.Equal("8000048000", copy.GetTagValue("95"));
            Assert.Equal("E800", copy.GetTagValue("9B"));
        }

        [Fact]
        public void LinesWithoutExactlyOneEqualsSignAreDropped()
        {
            EMVTagsClass tags = new EMVTagsClass();
            // "no separator" has no '=' and "9F03=00=01" has two, so both lines are dropped.
            tags.LoadFromTLVCRLF("9F02=000000001000\nno separator\n9F03=00=01\n");
            Assert.Single(tags.AllTags);
            Assert.Equal("000000001000", tags.GetTagValue("9F02"));
        }

        [Fact]
        public void TLVLengthIsTheValueByteCount()
        {
            EMVTagsClass tags = new EMVTagsClass();
            tags.SetTag("9F02", "000000001000");
            tags.SetTag("5F20", "");
            tags.SetTag("5F2A", "0840");
            // 9F02's 12 hex digits make 6 bytes, so its length byte is 06; the empty 5F20 is
            // omitted.
            Assert.Equal("9F02060000000010005F2A020840", tags.GetTLVHex());
            Assert.Equal(new byte[] { 0x9F, 0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0x10, 0x00, 0x5F, 0x2A, 0x02, 0x08, 0x40 }, tags.GetTLV());

            tags.Clear();
            tags.SetTag("71", new string('0', 2 * 200));
            tags.SetTag("72", new string('0', 2 * 300));
            byte[] tlv = tags.GetTLV();
            // A 200-byte value is written as 81 then C8 (200); a 300-byte value as 82 then 01 2C
            // (300).
            Assert.Equal(new byte[] { 0x71, 0x81, 0xC8 }, tlv[0..3]);
            // The 71 entry takes 1 tag byte, 2 length bytes and 200 value bytes, so 72 starts at
            // index 203 and its 4-byte header ends at 207.
            Assert.Equal(new byte[] { 0x72, 0x82, 0x01, 0x2C }, tlv[203..207]);
            Assert.Equal(207 + 300, tlv.Length);
        }
    }
}
