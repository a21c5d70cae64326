using System;

using Microsoft.Xna.Framework;

/// <summary>
/// The index is fixed at construction and can only be read back.
/// </summary>
public sealed class PlayerEventArgs : EventArgs
{
	PlayerIndex _playerIndex;

	/// <summary>
	/// Constructs a new event argument class for the specified PlayerIndex.
	/// </summary>
	public PlayerEventArgs(PlayerIndex playerIndex)
	{
		this._playerIndex = playerIndex;
	}

	/// <summary>
	/// Gets the PlayerIndex associated with this event.
	/// </summary>
	public PlayerIndex GetPlayer()
	{
		return _playerIndex;
	}
}
