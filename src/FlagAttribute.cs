using System;
using System.Runtime.InteropServices;

/// <summary>
/// Applies once per assembly. The constructor always sets the enabled state to true, whatever value
/// is passed in.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
[ComVisible(true)]
sealed class FlagAttribute : Attribute
{
    bool FlagsSet;
    bool mUseFlags;

    public FlagAttribute(bool useFlags)
    {
        FlagsSet = useFlags;
        mUseFlags = true;
    }

    public bool GetValue()
    {
        return (FlagsSet);
    }

    public bool IsEnabled()
    {
        return mUseFlags;
    }

    /// <summary>
    /// Changes only the enabled state. The value given to the constructor is left as it was.
    /// </summary>
    public void SetEnabled(bool isSet)
    {
        mUseFlags = isSet;
    }
}
