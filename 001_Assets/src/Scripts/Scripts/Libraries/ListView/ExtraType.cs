namespace Controls
{
    /// <summary>
    /// Что показывается в дополнительном месте под элементом списка (OnShowExtraSpace).
    /// </summary>
    public enum ExtraType
    {
        None,
        Context
    }
}
