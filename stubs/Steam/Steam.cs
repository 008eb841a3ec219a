// Steam stand-in (not the platform service): Init reports that Steam is not running; SetAchievement records and logs the name.
using System;
using System.Collections.Generic;

namespace SteamManagedWrapper
{
    public static class Steam
    {
    }
}
