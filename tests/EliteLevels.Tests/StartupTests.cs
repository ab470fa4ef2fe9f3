/*
 * Starts the plugin through TestHost and checks what startup leaves behind. One test reads the
 * written config file for its section headers and a default setting, and checks the log for the
 * patch summary line with its expected counts. The other checks that a conflicting plugin's guid
 * is warned about and that the loaded message still appears after that warning.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace EliteLevels.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartingThePluginWritesItsConfigAndBindsEveryPatch()
        {
            TestHost.Start();
            string cfg = File.ReadAllText(Path.Combine(TestHost.ConfigFolder, "TELVIVEL.EliteLevels.cfg"));
            foreach (string section in new[] { "[1. 일반]", "[2. 레벨 결정]", "[3. 바이옴별 범위]", "[4. 능력치]", "[5. 전리품]", "[6. 표시]",
                         "[7. 변이]", "[8. 몬스터 AI]", "[9. 디버그]", "[10. 멀티 인원 보정]", "[8-1. 대형 트롤]", "[8-11. 대형 경직]", "[8-20. 소형 Greyling]" })
                Assert.Contains(section, cfg);
            Assert.Contains("World Level Mode = Distance", cfg);
            // The summary line must match exactly, counts included, so adding or removing a patch
            // changes this expectation.
            Assert.Contains("[Info:EliteLevels] [EliteLevels:패치요약] 성공 37개 / 실패 0개", TestHost.Log());
        }

        [Fact]
        public void AConflictingPluginIsWarnedAboutAndLoadingStillFinishes()
        {
            TestHost.Start();
            var log = TestHost.Log();
            int warning = log.FindIndex(l => l.Contains("[EliteLevels:호환성]") && l.Contains(TestHost.ConflictingGuid));
            Assert.True(warning >= 0);
            // Comparing indexes proves loading went on past the warning instead of stopping at it.
            Assert.True(log.FindIndex(l => l.EndsWith("EliteLevels loaded.")) > warning);
        }
    }
}
