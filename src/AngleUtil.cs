/*
 * Wraps the difference of two radian angles into the range -π to π by adding or subtracting 2π;
 * for example, 3 minus -3 gives about -0.28.
 */
using Microsoft.Xna.Framework;

//Helper class for angles
internal sealed class AngleUtil
{
	public AngleUtil(){}
public static float AngleDifference(float left, float right)
	{
		return WrapAngle(left - right);
	}

	private static float WrapAngle(float angle)
	{
		while (angle < -MathHelper.Pi)
			angle += MathHelper.TwoPi;
		while (angle > MathHelper.Pi)
			angle -= MathHelper.TwoPi;
		return angle;
	}
}
