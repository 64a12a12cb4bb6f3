using System;
using System.Runtime.InteropServices;

/// <summary>
/// Managed mirrors of the Windows storage property query types. Field order and widths must match
/// the native layouts, because the structs are marshaled byte for byte.
/// </summary>
class StorageQuery
{
    public enum TStorageQueryType
    {
        PropertyStandardQuery = 0,          // Retrieves the descriptor
        PropertyExistsQuery,                // Used to test whether the descriptor is supported
        PropertyMaskQuery,                  // Used to retrieve a mask of writeable fields in the descriptor
        PropertyQueryMaxDefined     // use to validate the value
    };
    /// <summary>
    /// Values are sent as numbers. Scsi through Sd are 1 to 4 implicitly, and the last two members
    /// are pinned explicitly.
    /// </summary>
    public enum TStorageProtocolType
    {
        ProtocolTypeUnknown = 0x00,
        ProtocolTypeScsi,
        ProtocolTypeAta,
        ProtocolTypeNvme,
        ProtocolTypeSd,
        ProtocolTypeProprietary = 0x7E,
        ProtocolTypeMaxReserved = 0x7F
    }
    /// <summary>
    /// Members without an initializer count up from the previous one, so Rpmb is 16 and the jump to
    /// 48 makes the last member 55. Inserting a member shifts every later implicit value.
    /// </summary>
    public enum TStoragePropertyId
    {
        StorageDeviceProperty = 0,
        StorageAdapterProperty,
        StorageDeviceIdProperty,
        StorageDeviceUniqueIdProperty,                // See storduid.h for details
        StorageDeviceWriteCacheProperty,
        StorageMiniportProperty,                      // Miniport specific queries
        StorageAccessAlignmentProperty,
        StorageDeviceSeekPenaltyProperty,             // Indicates whether the device incurs a seek penalty
        StorageDeviceTrimProperty,                    // Indicates whether the device supports explicit TRIM commands.
        StorageDeviceWriteAggregationProperty,        // Indicates whether the device supports write aggregation.
        StorageDeviceDeviceTelemetryProperty,         // Indicates whether the device supports device telemetry.
        StorageDeviceLBProvisioningProperty,          // Indicates whether a logical unit supports thin provisioning.
        StorageDevicePowerProperty,                   // Indicates the power management capabilities of a storage device.
        StorageDeviceCopyOffloadProperty,             // Indicates the copy offload limits and capabilities of a storage device.
        StorageDeviceResiliencyProperty,              // Indicates the resiliency capabilities of a storage device.
        StorageDeviceMediumProductType,               // Indicates the rotation rate of the physical medium.  
        StorageDeviceRpmbProperty,            // Indicates if the device supports the RPMB data partition.
        StorageDeviceIoCapabilityProperty = 48,       // Indicates the device's I/O capabilities such as max queue depths etc.
        StorageAdapterProtocolSpecificProperty,       // Indicates StorageAdapterProperty specific to an adapter's underlying protocol. 
        StorageDeviceProtocolSpecificProperty,        // Indicates StorageDeviceProperty specific to a devices's underlying protocol. 
        StorageAdapterTemperatureProperty,            // Sends a protocol-specific query to retrieve adapter level telemetry data such as temperature, etc.
        StorageDeviceTemperatureProperty,             // Sends a protocol-specific query to retrieve device level telemetry data such as temperature, etc.
        StorageAdapterPhysicalTopologyProperty,       // Sends a protocol specific query to retrieve adapter's physical connector topology information.
        StorageDevicePhysicalTopologyProperty,        // Sends a protocol specific query to retrieve device's connector position, etc.
        StorageDeviceAttributesProperty,              // Indiciates device's specific physical drive attributes
    };
    public enum TStorageProtocolNVMeDataType
    {
        NVMeDataTypeUnknown = 0,
        NVMeDataTypeIdentify,
        NVMeDataTypeLogPage,
        NVMeDataTypeFeature
    };

    /// <summary>
    /// Only the two 4-byte fields are declared, so ProtocolSpecific starts at offset 8 in
    /// TStorageQueryWithBuffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TStoragePropertyQuery // STORAGE_PROPERTY_QUERY
    {
        public TStoragePropertyId PropertyId;
        public TStorageQueryType QueryType;
    };
    /// <summary>
    /// Seven 4-byte fields plus 12 reserved bytes make this block 40 bytes, so a payload placed
    /// right after it sits at ProtocolDataOffset 40.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TStorageProtocolSpecificData // STORAGE_PROTOCOL_SPECIFIC_DATA
    {
        public TStorageProtocolType ProtocolType;
        /// <summary>
        /// Declared as UInt32, so a TStorageProtocolNVMeDataType value needs a cast to go here.
        /// </summary>
        public UInt32 DataType;
        public UInt32 ProtocolDataRequestValue;
        public UInt32 ProtocolDataRequestSubValue;
        public UInt32 ProtocolDataOffset;
        public UInt32 ProtocolDataLength;
        public UInt32 FixedProtocolReturnData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Reserved;
    };
    /// <summary>
    /// Query, protocol block and payload are laid out back to back: 8 + 40 + 4096 = 4144 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TStorageQueryWithBuffer
    {
        public TStoragePropertyQuery Query;
        public TStorageProtocolSpecificData ProtocolSpecific;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] Buffer;
    };

}
