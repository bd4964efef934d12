namespace SevenZip
{
    /// <summary>
    /// The identifier of one coder property: ISetCoderProperties.SetCoderProperties takes an
    /// array of them, each paired with the value at the same index.
    /// </summary>
    public enum CoderPropID
    {
    }
}
