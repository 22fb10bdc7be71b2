namespace MelreRex
{
    /// <summary>
    /// SW-P-08 command bytes the driver handles when they come from the router.
    /// </summary>
    internal enum CommandByte : byte
    {
        IndividualCrosspointStatusMessage = 0x04,
        AllSourcesSourcesStatusResponse = 0x17,
        SourceNamesResponse = 0x6A,
        DestinationNamesResponse = 0x6B
    }
}
