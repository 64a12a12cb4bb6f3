using System.Text;
using CysaVex._0;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlashMonitor.Tests
{
    public class RulesTests
    {
        [Fact]
        public void GetIndexValue_ReadsWordSwappedAsciiAndHex()
        {
            // IDENTIFY strings hold two characters a word, the first in the high byte.
            byte[] identify = new byte[16];
            Encoding.ASCII.GetBytes("ePvlnaxe").CopyTo(identify, 2);
            Assert.Equal("Pelvanex", ATACommand.GetIndexValue(identify, 2, 8, 2, "1"));
            Assert.Equal("0102", ATACommand.GetIndexValue(new byte[] { 0x02, 0x01, 0x00 }, 0, 2, 2, "0"));
            // Too short a buffer gives nothing rather than a partial read.
            Assert.Equal("", ATACommand.GetIndexValue(new byte[] { 0x41, 0x42 }, 0, 2, 1, "1"));
        }

        [Fact]
        public void GetSMARTInfoEx_ReadsRawMostSignificantFirstAndEmptyForAbsentId()
        {
            byte[] smart = new byte[512];
            // Second entry (offset 14): id 0x09, raw bytes 0x10 0x27 at entry offsets 5 and 6.
            smart[14] = 0x09;
            smart[14 + 5] = 0x10;
            smart[14 + 6] = 0x27;
            Assert.Equal("2710", ATACommand.GetSMARTInfoEx(smart, "09", 2, 4));
            Assert.Equal("10", ATACommand.GetSMARTInfo(smart, "09", 1));
            Assert.Equal("", ATACommand.GetSMARTInfoEx(smart, "C2", 2, 4));
        }
    }
}
