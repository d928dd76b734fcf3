namespace ST10Programmer
{
    /// <summary>
    /// One record of a download: type and length, the 4-byte little-endian address, the data and
    /// the checksum byte, as FWsend sends them.
    /// </summary>
    public class DownloadDataItem
    {
        public byte   DataType;
        public byte   DataLength;
        public byte[] StartAddress;
        public byte[] Data;
        public byte   CRC;
    }
}
