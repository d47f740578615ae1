/// <summary>
/// The start: loads the level and runs it for a fixed span of game time, then exits.
/// </summary>
public static class Program
{
    public const float Seconds = 30f;

    public static int Main(string[] args)
    {
        Level.Start(1);
        Level.Run(Seconds);
        return 0;
    }
}
