/// <summary>
/// Holds the game-wide on/off state of eight gameplay modifiers as static flags, with constant
/// score multipliers, speed factors and timing scales beside them. Most description strings
/// interpolate these constants, so changing a multiplier updates its text. SetAll writes all eight
/// flags and CountActive reads all eight.
/// </summary>
public static class GameModifiers
{
	public static bool Auto;

	public const float AutoMultiplier = 1f;

	public static bool NoFail;

	public const float NoFailMultiplier = 0.65f;

	public static bool Drowsy;

	public const float DrowsyMultiplier = 0.85f;

	/// <summary>
	/// The Drowsy description writes 0.75x as literal text instead of reading this constant, and
	/// Rapid does the same with 1.25x.
	/// </summary>
	public const float DrowsySpeed = 0.75f;

	public static bool Rapid;

	public const float RapidMultiplier = 1.1f;

	public const float RapidSpeed = 1.25f;

	public static bool NoHold;

	public const float NoHoldMultiplier = 1f;

	public static bool Easy;

	public const float EasyMultiplier = 0.8f;

	public const float EasyTimingScale = 1.5f;

	public static bool Rough;

	public const float RoughMultiplier = 1.1f;

	public const float RoughTimingScale = 0.75f;

	/// <summary>
	/// Reflection has no multiplier constant; its description says it leaves the score unchanged.
	/// </summary>
	public static bool Reflection;

	/// <summary>
	/// This text does not interpolate AutoMultiplier and says scores won't submit.
	/// </summary>
	public static string AutoDescription => "<b>Auto</b>\nWatch an automatic playthrough of the map. \n \n Scores won't submit.";

	public static string NoFailDescription => $"<b>No-Fail</b>\nDropping below 0 health doesn't fail the map. \n \n Score Multiplier : {NoFailMultiplier}x";

	public static string DrowsyDescription => $"<b>Drowsy</b>\nGame speed = 0.75x. \n \n Score Multiplier : {DrowsyMultiplier}x";

	public static string RapidDescription => $"<b>Rapid</b>\nGame speed = 1.25x. \n \n Score Multiplier : {RapidMultiplier}x";

	public static string NoHoldDescription => $"<b>No-Hold</b>\nReplaces hold starts to normal notes. Replaces hold ends to nothing. \n \n Score Multiplier : {NoHoldMultiplier}x, but no hold ends = less total points";

	public static string EasyDescription => $"<b>Easy</b>\nMore lenient timing windows and higher note appear time. \n \n Score Multiplier : {EasyMultiplier}x";

	public static string RoughDescription => $"<b>Rough</b>\nMore strict timing windows and lower note appear time. \n \n Score Multiplier : {RoughMultiplier}x";

	public static string ReflectionDescription => "<b>Reflection</b>\nRight notes appear on the left and vice versa. \n \n Doesn't change score";

	/// <summary>
	/// Passing true also turns on Drowsy with Rapid and Easy with Rough at the same time.
	/// </summary>
	public static void SetAll(bool enabled)
	{
		Auto = enabled;
		NoFail = enabled;
		Drowsy = enabled;
		Rapid = enabled;
		NoHold = enabled;
		Easy = enabled;
		Rough = enabled;
		Reflection = enabled;
	}

	/// <summary>
	/// Returns a number from 0 to 8; for example, NoFail and Easy on gives 2.
	/// </summary>
	public static int CountActive()
	{
		int count = 0;
		if (Auto)
		{
			count++;
		}
		if (NoFail)
		{
			count++;
		}
		if (Drowsy)
		{
			count++;
		}
		if (Rapid)
		{
			count++;
		}
		if (NoHold)
		{
			count++;
		}
		if (Easy)
		{
			count++;
		}
		if (Rough)
		{
			count++;
		}
		if (Reflection)
		{
			count++;
		}
		return count;
	}
}
