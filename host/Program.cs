// The start: does the engine's part (README, "Start").
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
