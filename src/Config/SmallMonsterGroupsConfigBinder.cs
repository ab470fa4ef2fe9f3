/*
 * Creates one config section for each small monster group, in the order of
 * SmallMonsterGroups.Defaults, numbered upward from 8-20. Each section gets Enabled, Prefabs,
 * Override Circling and the three circling values. Groups with HasAttackInterval also get Attack
 * Interval Min and Max, and for other groups those fields stay unset. Each filled
 * SmallGroupRuntime is registered as soon as its section is bound.
 */
using BepInEx.Configuration;
using EliteLevels.AI;
using EliteLevels.Shared;

namespace EliteLevels.Config
{
    /// <summary>
    /// 소형 그룹을 정의 순서대로 '8-20','8-21','8-22' 라벨 순으로 바인딩. 그룹별 섹션
    /// 하나에 Prefabs·Override Circling·Circle Distance/Duration/Interval·(Attack Interval 그룹만) Attack Interval Min/Max.
    /// </summary>
    internal static class SmallMonsterGroupsConfigBinder
    {
        internal static void Bind(ConfigFile cfg)
        {
            // The number is part of the section name. Reordering or inserting groups therefore
            // changes the section names that later groups' saved values are stored under.
            int number = 20;
            foreach (SmallGroupDefault def in SmallMonsterGroups.Defaults)
            {
                string section = $"8-{number}. 소형 {def.Label}";
                number++;

                SmallGroupRuntime runtime = new SmallGroupRuntime { Group = def.Group };

                // Lang.T receives the same description in Korean and English.
                runtime.Enabled = cfg.Bind(section, "Enabled", true,
                    Lang.T(def.Label + " AI 변경 전체 켜기/끄기.",
                           "Master on/off switch for " + def.Label + " AI changes."));
                runtime.Prefabs = cfg.Bind(section, "Prefabs", def.DefaultPrefabs,
                    Lang.T("대상 프리팹 이름(쉼표 구분).", "Comma-separated target prefab names."));

                // Only this default comes from the group's definition. The three circling values
                // below always default to 0.
                runtime.OverrideCircling = cfg.Bind(section, "Override Circling", def.OverrideCirclingDefault,
                    Lang.T("켜면 아래 Circle Distance/Duration/Interval 값으로 바닐라 돌기 설정을 덮어씀. 끄면 이 모드가 " +
                           "돌기 관련 필드(m_circleTargetDistance/Duration/Interval, m_circulateWhileCharging류)를 전혀 " +
                           "건드리지 않고 바닐라 원래 동작을 그대로 유지(예: 멧돼지의 '멀어졌다가 다시 돌진'은 바닐라 돌기 값에 의존).",
                           "If enabled, overrides vanilla circling with the Circle Distance/Duration/Interval values below. If disabled, " +
                           "this mod never touches the circling fields (m_circleTargetDistance/Duration/Interval, m_circulateWhileCharging*) " +
                           "and vanilla's original behavior is kept as-is (e.g. the boar's 'retreat then charge' depends on vanilla circling values)."));
                runtime.CircleDistance = cfg.Bind(section, "Circle Distance", 0f,
                    Lang.T("타겟 주변을 도는 거리(m). 0이면 돌지 않음(바닐라 기본과 동일).",
                           "Distance (m) to circle around the target. 0 = no circling (same as vanilla default)."));
                runtime.CircleDuration = cfg.Bind(section, "Circle Duration", 0f,
                    Lang.T("한 번 돌기 시작하면 지속되는 시간(초). 0이면 돌지 않음.",
                           "How long (seconds) a circling bout lasts once started. 0 = no circling."));
                runtime.CircleInterval = cfg.Bind(section, "Circle Interval", 0f,
                    Lang.T("다시 돌기를 시작하는 간격(초). 0이면 돌지 않음.",
                           "Interval (seconds) between circling bouts. 0 = no circling."));

                // For groups without an attack interval, AttackIntervalMin and AttackIntervalMax
                // are never bound and stay null.
                if (def.HasAttackInterval)
                {
                    // 공격 종류가 바뀔 때마다 다음 대기시간을 Min~Max 안에서 새로 정하는 방식.
                    runtime.AttackIntervalMin = cfg.Bind(section, "Attack Interval Min", def.IntervalMin,
                        Lang.T("공격 종류가 바뀔 때마다 새로 정하는 다음 대기시간(초)의 최솟값. Min=Max=0이면 바닐라 그대로.",
                               "Minimum wait time (seconds), re-rolled only when the attack type changes. Min=Max=0 keeps vanilla behavior."));
                    runtime.AttackIntervalMax = cfg.Bind(section, "Attack Interval Max", def.IntervalMax,
                        Lang.T("다음 대기시간(초)의 최댓값.", "Maximum wait time (seconds)."));
                }

                // Registration happens only after every entry for the group has been bound.
                SmallMonsterGroups.Register(runtime);
            }
        }
    }
}
