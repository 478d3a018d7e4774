/// <summary>
/// Roles an anchor can take. Kept as plain ints, since the junction web code stores and compares
/// them as numbers.
/// </summary>
public static class SplineAnchorMode
{
    public const int OffCap = 0;
    public const int Input = 1;
    public const int Output = 2;
    public const int InputOut = 3;
    public const int OutputIn = 4;
    public const int EndOfLine = 5;
}
