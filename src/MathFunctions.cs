using UnityEngine;

public class MathFunctions 
{
	public static float pi = Mathf.PI;
	public static float fullCircle = Mathf.PI * 2;

	/// <summary>
	/// Mathf.Sign returns 1 for 0, so a zero sign gives a positive result.
	/// </summary>
	public static float CopySign(float val, float sign) {
		return Mathf.Sign(sign) * Mathf.Abs(val);
	}
	/// <summary>
	/// C# % keeps the dividend's sign, so negatives land in (0, 2π]. For example, -π/2 becomes 3π/2
	/// and -2π becomes 2π.
	/// </summary>
	public static float normalize(float angle) {
		if (angle < 0) {
			return fullCircle + angle % -fullCircle;
		}
		return angle % fullCircle;
	}

	/// <summary>
	/// Returns the angle to add to currentAngle to get to targetAngle in the shortest direction.
	/// </summary>
	/// <param name="targetAngle"></param>
	/// <param name="currentAngle"></param>
	/// <returns></returns>
	public static float angleDifference(float targetAngle, float currentAngle) {
		// The result lies in [-π, π]. Example: target 0.1 and current 6.2 give about 0.183,
		// turning forward across zero.
		targetAngle = normalize (targetAngle);
		currentAngle = normalize (currentAngle);
		if (targetAngle > currentAngle + pi) {
			currentAngle += fullCircle;
		}
		if (targetAngle < currentAngle - pi) {
			currentAngle -= fullCircle;
		}
		return targetAngle - currentAngle;
	}

	/// <summary>
	/// Returns the length-1 vector corresponding to the specified angle in radians
	/// </summary>
	/// <param name="angle"></param>
	/// <returns></returns>
	public static Vector2 Vector2FromAngle(float angle) 
	{
		return new Vector2 (Mathf.Cos (angle), Mathf.Sin (angle));
	}
}
