/*
 * An attribute that can be placed, more than once, on almost any kind of target. It carries four
 * settings with getters and setters, and new instances start with Required, ReadOnly and Editable
 * true and Label set to "Avoider".
 */
using System;
using System.Runtime.InteropServices;


[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct |
	AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property |
	AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
	AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited=false)]  
sealed class SettingAttribute : Attribute
{  
	bool Required;
	bool ReadOnly;
	string Label;
	bool Editable;

	public SettingAttribute()
	{
		Required = true;
		// ReadOnly and Editable both start true, and the setters change each one on its own with
		// no check between them.
		ReadOnly = true;
		Label = "Avoider";
		Editable = true;
	}
	public bool GetRequired()
	{
		return Required;
	}
	public bool GetReadOnly()
	{
		return ReadOnly;
	}
	public string GetLabel()
	{
		return Label;
	}
	public bool GetEditable()
	{
		return Editable;
	}

	public void SetRequired(bool required)
	{
		Required = required;
	}
	public void SetReadOnly(bool readOnly)
	{
		ReadOnly = readOnly;
	}
	public void SetLabel(string label)
	{
		Label = label;
	}
	public void SetEditable(bool editable)
	{
		Editable = editable;
	}
}
