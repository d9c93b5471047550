namespace ImageLib;

/// <summary>
/// Quarter-turn steps of a picture's rotation angle, in degrees.
/// </summary>
public static class RotationHelper
{
    public static bool IsValidRotation(double angle) => angle is 0 or 90 or 180 or 270;

    /// <summary>
    /// One quarter turn: 90 → 180 clockwise, 90 → 0 counter-clockwise. The caller folds 360 and
    /// −90 back into 0–270.
    /// </summary>
    public static double Rotate(double angle, bool clockWise) => clockWise ? angle + 90 : angle - 90;

    /// <summary>
    /// The next quarter-turn angle in that direction from any angle, within 0–270: 45 gives 90
    /// clockwise and 0 counter-clockwise, 300 gives 0 clockwise.
    /// </summary>
    public static double NextRotationAngle(double angle, bool clockWise)
    {
        var normalized = (angle % 360 + 360) % 360;
        var step = clockWise ? Math.Floor(normalized / 90) + 1 : Math.Ceiling(normalized / 90) - 1;
        return (step * 90 % 360 + 360) % 360;
    }
}
