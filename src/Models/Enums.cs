namespace ApiSup.Models
{
    /// <summary>
    /// Activation type
    /// </summary>
    public enum ActivationTypeEnum
    {
        /// <summary>
        /// Normal activation
        /// </summary>
        Normal,

        /// <summary>
        /// Soft key activation
        /// </summary>
        Softkey
    }

    /// <summary>
    /// No explicit values, so members are numbered by position from KeyFree = 0. Inserting or
    /// reordering members changes the numbers exchanged as integers; append new members at the end
    /// instead.
    /// </summary>
    public enum KeyStatusEnumEx
    {
        /// <summary>
        /// Free to use key
        /// </summary>
        KeyFree,
        /// <summary>
        /// Key doesnt exist
        /// </summary>
        KeyDoesntExist,
        /// <summary>
        /// Key is disabled
        /// </summary>
        KeyDisabled,
        /// <summary>
        /// Key expired
        /// </summary>
        KeyExpired,
        /// <summary>
        /// Key is activated
        /// </summary>
        KeyActivated,
        /// <summary>
        /// Key is bound with other mac
        /// </summary>
        KeyActivatedDifferentMac,
        /// <summary>
        /// Key has no more activations left
        /// </summary>
        KeyNoMoreUses,
        /// <summary>
        /// Bad format
        /// </summary>
        KeyBadFormat,
        /// <summary>
        /// Internal error
        /// </summary>
        KeyInternalError,
    }
    /// <summary>
    /// Explicit values are likely serialized as integers, so renumbering or reusing a value would
    /// change what stored or received data means. Unknown (0) is the default for a missing value.
    /// </summary>
    public enum DeviceTypeEnum
    {
        Unknown = 0,
        Windows = 1,
        Mac = 2,
        Android = 3,
        Ios = 4,
        MacExt = 5,
        WinChromeExt = 6,
        WinEdgeExt = 7,
        WinFirefoxExt = 8
    }
}
