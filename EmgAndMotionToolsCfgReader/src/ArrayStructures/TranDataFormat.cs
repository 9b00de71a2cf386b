namespace ArrayStructures
{
    /// <summary>
    /// The row of the analog-output arrays: the bank the device transmits, then the bank kept in the
    /// file. Every reader fills row 0 before row 1 in the same order.
    /// </summary>
    public enum tranDataFormat
    {
        DataInTransmit = 0,
        DataInFile = 1
    }
}
