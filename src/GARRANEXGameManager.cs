/// <summary>
/// Game-wide state; myLevel is the current level (2 is the kids' level).
/// </summary>
public static class GARRANEXGameManager
{
    public static int myLevel;
}
