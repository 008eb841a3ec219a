using System.IO;
using Xunit;

namespace TheSwapper.Tests
{
    public class StartTests
    {
        // G1: with no profile the start leads to profile creation; once a default profile exists,
        // the next start leads to the main menu.
        [Fact]
        public void G1_StartLeadsToProfileCreationThenToTheMainMenu()
        {
            using (var game = new GameRun())
            {
                game.Start();
                game.WaitFor("\"typeyourname: [] (focused)\"");
                game.Send("text Alice");
                game.WaitFor("\"ok\" @");
                game.Click("ok");
                game.WaitFor("\"continue_notcaps\"");
                Assert.True(File.Exists(Path.Combine(game.Profiles, "Alice.pro")));
                Assert.Equal(0, game.Close());

                game.Start();
                int shown = game.WaitFor("\"newgame\"");
                Assert.DoesNotContain("typeyourname", game.Output.Substring(shown));
                Assert.Equal(0, game.Close());
            }
        }
    }
}
