/*
 * Checks a new pinpad data object's defaults and what Clear resets: it empties the same tag store
 * in place, restores string fields and flags, and leaves the amounts untouched.
 */
using PinPad.Common;
using Xunit;

namespace PinPad.Tests
{
    public class PinpadDataClassTests
    {
        [Fact]
        public void NewInstanceStartsEmptyWithTags()
        {
            PinpadDataClass data = new PinpadDataClass();
            Assert.NotNull(data.EMVTags);
            Assert.Empty(data.EMVTags.AllTags);
            Assert.Equal("", data.Track2);
            Assert.Equal("", data.PAN);
            Assert.Equal("", data.TVR);
            // SignatureRequired defaults to true, and Clear puts it back to true as well.
            Assert.True(data.SignatureRequired);
        }

        [Fact]
        public void ClearEmptiesTheSameTagsAndKeepsAmounts()
        {
            PinpadDataClass data = new PinpadDataClass();
            EMVTagsClass held = data.EMVTags;
            held.SetTag("95", "8000048000");
            data.Amount = 10.5;
            data.CashBackAmount = 2;
            data.PAN = "4111111111111111";
            data.Last4 = "1111";
            data.SignatureRequired = false;
            data.EMVTrans = true;
            data.ManualTrans = true;
            data.FallBackTrans = true;

            data.Clear();

            // Clear empties the existing tag object instead of replacing it, so a reference held
            // before Clear sees the emptied store.
            Assert.Same(held, data.EMVTags);
            Assert.Empty(held.AllTags);
            Assert.Equal("", data.PAN);
            Assert.Equal("", data.Last4);
            Assert.True(data.SignatureRequired);
            Assert.False(data.EMVTrans);
            Assert.False(data.ManualTrans);
            Assert.False(data.FallBackTrans);
            // Amount and CashBackAmount keep their values through Clear.
            Assert.Equal(10.5, data.Amount);
            Assert.Equal(2, data.CashBackAmount);
        }
    }
}
