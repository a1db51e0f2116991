namespace core.otData.managedData
{
    /// <summary>
    /// Text encodings for otMutableString.Append. The platform default appends the whole string
    /// as is, which Append takes as a start index of -1.
    /// </summary>
    internal enum otStringEncoding
    {
        OtStringEncodingPlatformDefault = -1
    }
}
