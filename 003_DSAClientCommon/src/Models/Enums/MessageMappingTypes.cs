namespace DSAClientCommon.Models.Enums
{
    /// <summary>
    /// Tells what kind of target a UiMessage's AppliesToIds refer to.
    /// </summary>
    public enum MessageMappingTypes
    {
        None = 0,
        Device = 1,
        Application = 2,
    }
}
