namespace Host
{
    using System;

    /// <summary>
    /// The engine's part of the game: builds the scene and runs the frame loop.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("host: the scene and frame loop are not built yet");
            return 0;
        }
    }
}
