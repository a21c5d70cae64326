/*
 * An assembly-level attribute that holds one boolean fixed at construction, plus an enabled flag
 * that starts true and can later be switched through SetEnabled.
 */
using System;
using System.Runtime.InteropServices;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
[ComVisible(true)]
sealed class FlagAttribute : Attribute
{
    bool mValue;
    bool mEnabled;

    public FlagAttribute(bool value)
    {
        mValue = value;
        mEnabled = true;
    }

    public bool GetValue()
    {
        return (mValue);
    }

    public bool IsEnabled()
    {
        return mEnabled;
    }

    public void SetEnabled(bool enabled)
    {
        mEnabled = enabled;
    }
}
