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
            Assert.True(tags.SetTag("9F02", "000000001000"));

            string value = "old";
            Assert.True(tags.GetTag("9F02", ref value));
            Assert.Equal("000000001000", value);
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
            Assert.Equal("95=8000048000\n9B=E800\n", tags.GetTLVCRLF());

            EMVTagsClass copy = new EMVTagsClass();
            copy.SetTag("OLD", "01");
            copy.LoadFromTLVCRLF(tags.GetTLVCRLF());
            Assert.Equal(2, copy.AllTags.Count);
            Assert.Equal("8000048000", copy.GetTagValue("95"));
            Assert.Equal("E800", copy.GetTagValue("9B"));
        }

        [Fact]
        public void LinesWithoutExactlyOneEqualsSignAreDropped()
        {
            EMVTagsClass tags = new EMVTagsClass();
            tags.LoadFromTLVCRLF("9F02=000000001000\nno separator\n9F03=00=01\n");
            Assert.Single(tags.AllTags);
            Assert.Equal("000000001000", tags.GetTagValue("9F02"));
        }
    }
}
