namespace SPBGCS
{
    /// <summary>
    /// Kind of an entry that ErrorAndLog.WriteLog writes: Error entries get the "Error_" prefix
    /// and a stack trace, every other kind the "Info_" prefix.
    /// </summary>
    public enum LogType
    {
        Error,
        Info
    }
}
