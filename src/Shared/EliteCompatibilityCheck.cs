using BepInEx.Bootstrap;
using BepInEx.Logging;

namespace EliteLevels.Shared
{
    /// <summary>
    /// 다른 모드와의 충돌을 감지해 경고 로그를 남겨주는 가벼운 호환성 확인.
    /// 충돌이 감지돼도 로드를 막지 않고, 단지 문제점을 로그로 안내만 한다.
    /// (예: 원본 CreatureLevelControl(CLLC) 모드는 EliteLevels의 별·레벨 표시/스탯 계산과
    /// 같은 대상을 건드려 충돌할 수 있으므로 함께 사용하지 않는 것을 권장한다.)
    /// </summary>
    internal static class EliteCompatibilityCheck
    {
        // 함께 로드되면 EliteLevels와 기능상 겹쳐 충돌할 수 있는 모드 목록 (GUID, 사람이 읽는 이름).
        private static readonly (string guid, string name)[] ConflictingMods =
        {
            ("org.bepinex.plugins.creaturelevelcontrol", "CLLC(CreatureLevelAndLootControl)"),
            ("authorone.elitecreaturesreborn", "EliteCreaturesReborn"),
            ("authortwo.dangerousenemies.bigedition", "DangerousEnemies BIG Edition"),
            ("authortwo.dangerousenemies.SMALLedition", "DangerousEnemies SMALL Edition"),
        };

        /// <summary>
        /// This only logs. Nothing is disabled or unloaded when a match is found.
        /// </summary>
        internal static void CheckOnce()
        {
            foreach ((string guid, string name) in ConflictingMods)
            {
                // The lookup is by exact GUID key, so each entry must match the other plugin's
                // GUID as written.
                if (Chainloader.PluginInfos.ContainsKey(guid))
                {
                    Plugin.Log.LogWarning($"[EliteLevels:호환성] '{name}'(GUID={guid})가 함께 로드되어 있음 — " +
                        "별/레벨/변이 계열 기능이 EliteLevels와 겹쳐 충돌할 수 있어 함께 사용하지 않는 것을 권장.");
                }
            }
        }
    }
}
