// Stand-in for BS.GameEntityComponent, the app's entity module: it holds the worker that makes characters.
namespace BS.GameEntityComponent
{
    public static class GameEntityManager
    {
        public static object Worker { get; set; }
    }
}
