/*
 * Static helpers over one shared Random: uniform floats in a range and unit direction vectors.
 */
using System;
using Microsoft.Xna.Framework;

public static class RandomHelper
{
	static Random random = new Random();


		public static Random GetRandom() {
		return random;
	}

	public static float RandomRange(float minValue, float maxValue) {
		return minValue + (float)random.NextDouble() *
			(maxValue - minValue);
	}

	public static Vector2 RandomDirection()
	{
		float angle = RandomRange(0, MathHelper.TwoPi);
		return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
	}

	/// <summary>
	/// Angles are given in degrees and shifted back by a quarter turn, so 0 degrees yields (0, -1)
	/// and 90 yields (1, 0).
	/// </summary>
	public static Vector2 RandomDirectionInRange(float minAngle, float maxAngle)
	{
		float angle = RandomRange(
			MathHelper.ToRadians(minAngle), MathHelper.ToRadians(maxAngle)) - MathHelper.PiOver2;
		return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
	}
}
