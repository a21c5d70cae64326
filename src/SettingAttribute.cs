using System;
using System.Runtime.InteropServices;


/// <summary>
/// Can be applied many times to most kinds of target.
/// </summary>
[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct |
	AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property |
	AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
	AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited=false)]  
sealed class SettingAttribute : Attribute
{  
	bool SetFlags;
	bool CheckTriggers;
	string Game;
	bool AffectOthers;

	/// <summary>
	/// Every flag defaults to true and the label defaults to the game name.
	/// </summary>
	public SettingAttribute()
	{
		SetFlags = true;
		CheckTriggers = true;
		Game = "Avoider";
		AffectOthers = true;
	}
	/// <summary>
	/// Each getter returns its field unchanged, and each setter overwrites it with no checks.
	/// </summary>
	public bool GetRequired()
	{
		return SetFlags;
	}
	public bool GetReadOnly()
	{
		return CheckTriggers;
	}
	public string GetLabel()
	{
		return Game;
	}
	public bool GetEditable()
	{
		return AffectOthers;
	}

	public void SetRequired(bool setFlag)
	{
		SetFlags = setFlag;
	}
	public void SetReadOnly(bool checkTriggers)
	{
		CheckTriggers = checkTriggers;
	}
	public void SetLabel(string name)
	{
		Game = name;
	}
	public void SetEditable(bool affectOthers)
	{
		AffectOthers = affectOthers;
	}
}
