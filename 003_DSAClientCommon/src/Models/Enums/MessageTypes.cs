namespace DSAClientCommon.Models.Enums
{
    /// <summary>
    /// Message severity levels, with None at 0.
    /// </summary>
    public enum MessageTypes
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Success = 3,
    }
}
