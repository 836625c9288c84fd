namespace Start
{
    static class Program
    {
        /// <summary>
        /// Arguments: [map asset [level physics asset]]
        /// </summary>
        static void Main(string[] args)
        {
            using (StartGame game = new StartGame(args))
            {
                game.Run();
            }
        }
    }
}
