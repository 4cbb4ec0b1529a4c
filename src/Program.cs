namespace HeightmapCollision
{
    #if WINDOWS || XBOX
    static class Program
    {
        static void Main()
        {
            using (HeightmapCollisionGame game = new HeightmapCollisionGame())
            {
                game.Run();
            }
        }
    }
    #endif
}
