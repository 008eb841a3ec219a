/*
 * Serializable test record of a level change under the short tags TDLC, L and NL. The constructor
 * fills both names before AddToLog, so the logged entry carries them.
 */
using System.Security.Cryptography;
using AdvanceMath;
using TE;
using TE.Common;

namespace TheSwapper
{
    [TrueEngineSerializable("TDLC")]
    public class TestDataLevelChange : TestData
    {
        [TrueEngineSerializable("L")]
        public string LevelName
        {
            get;
            set;
        }

        [TrueEngineSerializable("NL")]
        public string NextLevelName
        {
            get;
            set;
        }

        public TestDataLevelChange(string levelName, string nextLevelName)
        {
            this.LevelName = levelName;
            this.NextLevelName = nextLevelName;
            AddToLog();
        }
    }
}
