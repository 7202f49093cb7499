/*
 * Entry point that creates the game, runs its loop and disposes of it afterwards.
 */
namespace CloudDemo
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
