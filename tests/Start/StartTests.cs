using System.Diagnostics;
using System.IO;
using Xunit;

namespace Core.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_RunsFramesAndExitsByItself()
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "Game.dll");
            info.WorkingDirectory = Path.GetDirectoryName(typeof(StartTests).Assembly.Location);
            info.Environment["START_FRAMES"] = "90";
            using (Process game = Process.Start(info))
            {
                Assert.True(game.WaitForExit(60000), "the start program did not exit");
                Assert.Equal(0, game.ExitCode);
            }
        }
    }
}
