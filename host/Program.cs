// The start: does Unity's part and no more.
public static class Program
{
    public static void Main(string[] args)
    {
    }
}
