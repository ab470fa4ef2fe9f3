/*
 * Bootstraps the plugin on load. Awake stores the instance and logger in statics, logs the loaded
 * dll's write time and hash prefix, initialises language strings, binds config, applies each
 * Harmony patch class separately, then warns about conflicting plugins. Patch classes log through
 * the static Log, so it is set first. Build info, each patch class and the compatibility check
 * catch and log their own exceptions, so a failure there does not stop the rest of loading.
 */
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using EliteLevels.Shared;
using EliteLevels.Stats;
using EliteLevels.Mutations.Effects;

namespace EliteLevels
{
    [BepInPlugin("TELVIVEL.EliteLevels", "EliteLevels", "1.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so that patch classes and helpers can log without holding a plugin reference.
        /// </summary>
        public static ManualLogSource Log;
        public static Plugin Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            LogBuildInfo();

            Lang.Init();
            // Config is bound before patches are applied, so patched methods that read config
            // entries find them already bound.
            EliteLevels.Config.EliteLevelsConfig.Bind(Config);
            ApplyHarmonyPatchesIsolated();

            CheckCompatibility();

            Log.LogInfo("EliteLevels loaded.");
        }

        /// <summary>다른 모드와의 충돌을 미리 감지해 경고 로그로만 안내. 기능은 그대로 유지한다.</summary>
        private void CheckCompatibility()
        {
            try
            {
                EliteCompatibilityCheck.CheckOnce();
            }
            catch (System.Exception e)
            {
                Log.LogWarning($"[EliteLevels:호환성] 확인 실패 — {e.Message}");
            }
        }

        /// <summary>
        /// [HarmonyPatch]가 붙은 패치 클래스를 각각 별도로 패치 적용(패치 단위 격리).
        /// 패치 하나가 실패해도 그 기능만 비활성화되고 나머지는 정상 적용되며, 실패 사유는 별도 로그에 기록.
        /// </summary>
        private void ApplyHarmonyPatchesIsolated()
        {
            var harmony = new Harmony("TELVIVEL.EliteLevels");
            int applied = 0;
            int failed = 0;

            // Only types that carry HarmonyPatch themselves (inherit false) are picked up; other
            // types in the assembly are skipped.
            var types = AccessTools.GetTypesFromAssembly(System.Reflection.Assembly.GetExecutingAssembly())
                .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);

            foreach (var type in types)
            {
                try
                {
                    // Each class gets its own processor inside its own try, so an exception here
                    // leaves only this class unpatched.
                    harmony.CreateClassProcessor(type).Patch();
                    applied++;
                }
                catch (System.Exception e)
                {
                    failed++;
                    Log.LogError($"[EliteLevels:패치실패] '{type.FullName}' 패치 적용 실패 — 이 기능만 비활성화된 채로 나머지는 계속 진행됨. {e}");
                }
            }

            Log.LogInfo($"[EliteLevels:패치요약] 성공 {applied}개 / 실패 {failed}개");
        }

        /// <summary>현재 로드된 dll의 파일 수정시각 + 짧은 MD5(8자리)를 로그에 남겨 실제 빌드 여부를 바로 확인.</summary>
        private void LogBuildInfo()
        {
            try
            {
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                var modifiedAt = System.IO.File.GetLastWriteTime(path);
                string md5;
                using (var md5Algo = System.Security.Cryptography.MD5.Create())
                using (var stream = System.IO.File.OpenRead(path))
                {
                    byte[] hash = md5Algo.ComputeHash(stream);
                    // Only the first 4 hash bytes are formatted; ToString joins them with dashes,
                    // which Replace strips, leaving 8 hex characters.
                    md5 = System.BitConverter.ToString(hash, 0, 4).Replace("-", "");
                }
                Logger.LogInfo($"[EliteLevels:빌드정보] dll 수정시각={modifiedAt:yyyy-MM-dd HH:mm:ss}, md5앞8자리={md5}");
            }
            catch (System.Exception e)
            {
                Logger.LogWarning($"[EliteLevels:빌드정보] 확인 실패 — {e.Message}");
            }
        }
    }
}
