/*
 * Holds a threaded HTTP fetcher for a player-statistics service. SendGameStartTime builds a
 * request URL from a fixed base and keeps the fetcher in startHttp, replacing any earlier one; the
 * other two methods have empty bodies.
 */
using TE;
using AdvanceMath;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    public static class PlayerstatHelper
    {
        private static readonly string serviceUrlBeginning =
            "http://stats.example/theswapper/service/";

        private static HttpFetcherThreaded startHttp;
        private static readonly HttpFetcherThreaded endHttp;

        public static void SendGameStartTime()
        {
            startHttp = new HttpFetcherThreaded(serviceUrlBeginning + "playerstats.php?st=1&lv=",
                20000, true);
        }

        public static void SendPlayerStats()
        {
        }

        public static void KillAllConnections()
        {
        }
    }
}
