using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using EliteLevels.AI;
using EliteLevels.Shared;

namespace EliteLevels.Config
{
    /// <summary>
    /// 항목을 일일이 하드코딩하는 대신,
    /// BigMonsterGroups 레지스트리의 기본값(Defaults)을 순회하며
    /// 항목을 "동적으로" 바인딩합니다.
    ///
    /// 규칙:
    ///  - 몬스터 그룹 섹션은 "8-N. 대형 [몬스터이름]"으로 생성
    ///  - 공격 패턴 항목에는 Order 번호를 부여하여 순서대로 정렬되도록 구성
    ///  - 경직 항목은 "8-11. 대형 경직" 섹션에 모아서 생성
    /// </summary>
    internal static class BigMonsterGroupsConfigBinder
    {
        internal static void Bind(ConfigFile cfg)
        {
            // Numbered from 1 in the order of Defaults. Reordering Defaults renames the sections,
            // so saved values no longer match them.
            int groupIndex = 0;

            foreach (BigGroupDefault def in BigMonsterGroups.Defaults)
            {
                groupIndex++;

                // 몬스터의 다국어 이름으로 섹션 생성 (예: "8-4. 대형 보스 (Boss)")
                string sectionName = $"8-{groupIndex}. 대형 {def.SectionLabel}";

                BigGroupRuntime runtime = new BigGroupRuntime
                {
                    Group          = def.Group,
                    ThrowBucketOnly = def.ThrowBucketOnly,
                    Attacks        = new Dictionary<string, BigAttackEntry>(StringComparer.OrdinalIgnoreCase)
                };

                // 섹션 1: 마스터 스위치
                runtime.Enabled = cfg.Bind(sectionName, "Enabled", true,
                    Lang.T($"{def.SectionLabel} 공격 패턴·경직 재조정 전체 켜기/끄기.", $"Master on/off switch for {def.ConfigLabel} attack patterns and stagger tuning."));

                // 섹션 2: 대상 프리팹 시스템 명칭
                runtime.Prefabs = cfg.Bind(sectionName, "Prefabs", def.DefaultPrefabs,
                    Lang.T($"대상 프리팹 이름(쉼표 구분).", $"Comma-separated target prefab names."));

                // Decreasing Order values keep the entries in bind order in ConfigurationManager.
                // Higher Order is listed first.
                int order = 1000; // 기본 순서값
                
                // 기본 공격 패턴 순회 바인딩
                foreach (AttackDefault atk in def.Attacks)
                {
                    // A repeated attack key overwrites the earlier entry.
                    runtime.Attacks[atk.Key] = BindAttack(cfg, sectionName, def.ConfigLabel, atk, ref order);
                }

                // 특수 공격 패턴 (양동이 던지기, 양동이 근접)가 있을 경우
                if (def.ThrowDefault.HasValue)       runtime.ThrowEntry      = BindAttack(cfg, sectionName, def.ConfigLabel, def.ThrowDefault.Value, ref order);
                // Bound after the regular attacks, so these entries are listed last in the
                // section.
                if (def.MeleeBucketDefault.HasValue)  runtime.MeleeBucketEntry = BindAttack(cfg, sectionName, def.ConfigLabel, def.MeleeBucketDefault.Value, ref order);

                // AOE 범위 컨픽 (Abomination 그룹 전용 - 기본값 5m)
                if (def.Group == BigMonsterGroup.Abomination)
                {
                    runtime.AbominationAoeRange = cfg.Bind(sectionName, $"({def.ConfigLabel}) AOECrush Range", 5.0f,
                        Lang.T($"AOECrush 공격의 판정 범위(m). 바닐라 기본값은 DangerousEnemies 조사 기준 5m로 확인됨.", $"AOECrush attack hit range (m). Vanilla default confirmed as 5m via DangerousEnemies research."));
                }

                // 경직 컨픽
                if (def.StaggerFactorDefault >= 0)
                {
                    // This section is shared by all groups. The group label in the key keeps the
                    // entries apart.
                    runtime.StaggerDamageFactor = cfg.Bind("8-11. 대형 경직", $"({def.ConfigLabel}) Stagger Damage Factor", def.StaggerFactorDefault,
                        Lang.T($"낮을수록 적은 피해로도 쉽게 경직됨(최대체력 대비 비율). 바닐라 추정 기본값 0.3.", $"Lower = staggers more easily (fraction of max HP needed). Vanilla default assumed ~0.3."));

                    runtime.StaggerDrainMultiplier = cfg.Bind("8-11. 대형 경직", $"({def.ConfigLabel}) Stagger Drain Multiplier", def.StaggerDrainDefault,
                        Lang.T($"경직 게이지가 회복되는 속도 배율. 낮을수록 경직 효과가 오래감.", $"Multiplier for how fast the stagger gauge drains. Lower = stagger lasts longer."));
                }

                // 레지스트리에 등록
                BigMonsterGroups.Register(runtime);
            }
        }

        /// <summary>
        /// 각 하나의 공격 패턴에 대한 컨픽 항목(배속 최솟값, 최댓값, 지속 시간 및 지연 시간)을 생성합니다.
        /// </summary>
        private static BigAttackEntry BindAttack(ConfigFile cfg, string section, string groupLabel, AttackDefault atk, ref int order)
        {
            // Keys are built from the labels, so two attacks in one group with the same label
            // would bind to the same entries.
            string prefix = $"({groupLabel}) {atk.Label}";

            var entry = new BigAttackEntry
            {
                Label    = atk.Label,
                SpeedMin = cfg.Bind(section, $"{prefix} Speed Min", atk.SpeedMin,
                    Desc($"{atk.Label} 공격 시작 시 적용할 애니메이션 속도 배율의 최솟값(1.0=변화 없음).",
                         $"Minimum animation speed multiplier rolled when {atk.Label} starts (1.0 = no change).", order--)),
                SpeedMax = cfg.Bind(section, $"{prefix} Speed Max", atk.SpeedMax,
                    Desc($"{atk.Label} 공격 시작 시 적용할 애니메이션 속도 배율의 최댓값.",
                         $"Maximum animation speed multiplier rolled when {atk.Label} starts.", order--)),
                Duration = cfg.Bind(section, $"{prefix} Duration", atk.Duration,
                    Desc($"속도 배율이 유지되는 시간(초). 0 이하면 다음 공격으로 전환될 때까지 무제한 유지.",
                         $"How long (seconds) the speed multiplier lasts. <=0 means it lasts until the next attack starts.", order--)),
                IntervalMin = cfg.Bind(section, $"{prefix} Interval Min", atk.IntervalMin,
                    Desc($"{atk.Label} 공격 후 다음 대기시간(초)의 최솟값. Min=Max=0이면 바닐라 그대로.",
                         $"Minimum wait time (seconds) after {atk.Label}. Min=Max=0 keeps vanilla behavior.", order--)),
                IntervalMax = cfg.Bind(section, $"{prefix} Interval Max", atk.IntervalMax,
                    Desc($"{atk.Label} 공격 후 다음 대기시간(초)의 최댓값.",
                         $"Maximum wait time (seconds) after {atk.Label}.", order--))
            };

            // Each attack uses 5 values and then skips 5 more. Example: the first attack uses 1000
            // to 996 and the next starts at 990.
            order -= 5; // 각 공격 패턴 그룹 단위로 5씩 차감하여 공격 아이템 간 순서를 부여
            return entry;
        }

        /// <summary>ConfigDescription 도우미 빌더</summary>
        private static ConfigDescription Desc(string ko, string en, int order)
            => new ConfigDescription(Lang.T(ko, en), null, new ConfigurationManagerAttributes { Order = order });
    }
}
