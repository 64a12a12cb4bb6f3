/*
 * Exercises the security erase of ATACommand on drives picked by serial through
 * Machine.DiskInfoOn, each test calling Machine.Use first. A drive that is not frozen must accept
 * doErase and end with no partitions. A frozen drive must refuse the erase and keep its volume.
 */
using System.IO;
using System.Linq;
using CysaVex._0;
using Xunit;

namespace FlashMonitor.Tests
{
    public class EraseTests
    {
        /// <summary>
        /// After an erase, the partition list has no items and its text shows the placeholder
        /// instead of a volume.
        /// </summary>
        static void AssertNoPartition(string serial)
        {
            DiskInfo diskInfo = Machine.DiskInfoOn(serial);
            Assert.Empty(diskInfo.CB_PartitionList.Items);
            Assert.Equal("No Partition", diskInfo.CB_PartitionList.Text);
        }

        [Fact]
        public void SecurityErase_EmptiesSataDrivesThroughAtaAndSatPassThrough()
        {
            Machine.Use();
            // PHYSICALDRIVE2 answers ATA pass-through, PHYSICALDRIVE0 SCSI/SAT pass-through.
            foreach (string serial in new[] { "PLX3A0000003", "PLX5A0000001" })
            {
                ATACommand disk = Machine.DiskInfoOn(serial).SelectDisk;
                Assert.False(disk.frozen());
                Assert.True(disk.doErase());
                AssertNoPartition(serial);
            }
        }

        [Fact]
        public void SecurityErase_SendsNothingToAFrozenDrive()
        {
            // The option passed to Use marks this drive frozen, so doErase must return false and
            // the E: volume must stay listed.
            Machine.Use("PHYSICALDRIVE2.Frozen=1");
            ATACommand disk = Machine.DiskInfoOn("PLX3A0000003").SelectDisk;
            Assert.True(disk.frozen());
            Assert.False(disk.doErase());
            Assert.Equal(new object[] { "E:" }, Machine.DiskInfoOn("PLX3A0000003").CB_PartitionList.Items.Cast<object>());
            Assert.DoesNotContain("Password=", File.ReadAllText(Machine.Path));
        }

        [Fact]
        public void SecurityErase_CleansAnNvmeDriveThroughDiskpart()
        {
            Machine.Use();
            Machine.DiskInfoOn("PLX7N0000002").SelectDisk.doErase();
            AssertNoPartition("PLX7N0000002");
        }
    }
}
