/// <summary>
/// Easing curves: t the time, b the start value, c the change, d the duration.
/// </summary>
public static class Easing
{
	/// <summary>
	/// Quadratic ease-out: t=d gives b+c; t=d/2 gives b+0.75c.
	/// </summary>
	public static float EaseOutQuad(float t, float b, float c, float d)
	{
		t /= d;
		return -c * t * (t - 2) + b;
	}
}
