namespace DSAClientCommon.Models.Enums
{
    /// <summary>
    /// Values for AvailableUpdate.ShowMessagePreExpand, with None at 0.
    /// </summary>
    public enum PreExpandMessageType
    {
        None = 0,
        WithoutOptIn = 1,
        WithOptIn = 2,
    }
}
