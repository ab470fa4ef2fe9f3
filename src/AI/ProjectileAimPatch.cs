using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using EliteLevels.Config;

namespace EliteLevels.AI
{
    /// <summary>
    /// 트롤이 던지는 투사체의 날아가는 속도와 포물선을 설정에 따라 변경하는 패치입니다.
    ///
    /// Projectile.Setup에서 소유자가 트롤/서리트롤일 때 velocity의 크기를 키우고
    /// (+조준 켜기면 도착지가 플레이어에게 가도록 방향까지 재계산),
    /// 중력을 속도에 맞춰 키워 포물선을 납작하게 바꿉니다.
    ///
    /// 조준 방식: gravity를 배율×배율로 키워 포물선 초점을 조준 시점에 고정합니다.
    /// 도착지는 조준 시점 기준이며, 날아가는 동안 플레이어가 멀어지면 빗나갑니다.
    /// </summary>
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class ProjectileAimPatch
    {
        // 미확인 트롤 프리팹 이름은 한 번만 기록합니다.
        private static readonly HashSet<string> s_unknownTrollLogged = new HashSet<string>();

        // 조준 로그는 [DebugLogging] 아래에 속하나 대량 투사체 시 로그를 범람시키지 않도록 소유자 프리팹별 쿨다운
        private static readonly Dictionary<string, float> s_lastLogTime = new Dictionary<string, float>();

        /// <summary>
        /// Runs before Setup, so the changed ref velocity and m_gravity are what the projectile
        /// launches with. Only the Troll and TrollFrost prefab names (case-insensitive) are
        /// changed; every other owner returns with velocity untouched.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix(Projectile __instance, Character owner, ref Vector3 velocity)
        {
            // Errors are logged and swallowed, so Setup still runs with whatever velocity and
            // gravity had been set before the failure.
            try
            {
                if (owner == null) return;

                string prefabName = Utils.GetPrefabName(owner.gameObject);

                bool isTroll = string.Equals(prefabName, "Troll", StringComparison.OrdinalIgnoreCase);
                bool isFrostTroll = string.Equals(prefabName, "TrollFrost", StringComparison.OrdinalIgnoreCase);

                if (!isTroll && !isFrostTroll)
                {
                    // 감멜트롤 프리팹명이 정확히 무엇인지 모르니, troll이 포함된 이름이 지나가면 한 번만 기록합니다.
                    if (EliteLevelsConfig.DebugLogging.Value
                        && prefabName.IndexOf("troll", StringComparison.OrdinalIgnoreCase) >= 0
                        && s_unknownTrollLogged.Add(prefabName))
                    {
                        Plugin.Log.LogInfo($"[EliteLevels:투사체] 'troll'이 포함된 미확인 프리팹 발견: '{prefabName}' — 감멜트롤이면 ProjectileAimPatch.cs에 추가 필요.");
                    }
                    return;
                }

                // TrollFrost reads the Gammeltroll settings, not the Troll ones.
                float speedPercent = isTroll ? EliteLevelsConfig.TrollRockSpeedPercent.Value : EliteLevelsConfig.GammeltrollTreeSpeedPercent.Value;
                bool aimAtTarget = isTroll ? EliteLevelsConfig.TrollRockAimAtTarget.Value : EliteLevelsConfig.GammeltrollTreeAimAtTarget.Value;
                float maxAimRange = isTroll ? EliteLevelsConfig.TrollRockMaxAimRange.Value : EliteLevelsConfig.GammeltrollTreeMaxAimRange.Value;
                float aoeRadius = isTroll ? EliteLevelsConfig.TrollRockAoeRadius.Value : EliteLevelsConfig.GammeltrollTreeAoeRadius.Value;

                // A setting of 50 gives 1.5 and -100 gives 0, which zeroes both velocity and
                // gravity.
                float speedMultiplier = 1f + speedPercent / 100f;

                Vector3 velocityBefore = velocity;
                // Scaling velocity by k and gravity by k² keeps the same path at k times the
                // speed. For example, k = 1.5 gives 2.25 times the gravity and the same landing
                // point.
                float gravityBefore = __instance.m_gravity;

                // 중력 배율 = speedMultiplier^2
                __instance.m_gravity *= speedMultiplier * speedMultiplier;

                // This overwrites the prefab's blast radius on every branch, including when aiming
                // is off or no target is found.
                __instance.m_aoe = aoeRadius;

                if (!aimAtTarget)
                {
                    velocity = velocity * speedMultiplier;
                    LogThrottled(owner, prefabName, velocityBefore, velocity, gravityBefore, __instance.m_gravity, null, null);
                    return;
                }

                // --- 조준 켜기: 플레이어를 향해 조준 ---

                Character target = FindTarget(owner, maxAimRange);

                if (target == null)
                {
                    // 타겟을 못 찾으면 조준만 포기하고 속도 배율은 그대로 둡니다.
                    velocity = velocity * speedMultiplier;

                    return;
                }

                Vector3 launchPos = __instance.transform.position;
                Vector3 targetPos = target.GetCenterPoint();
                Vector3 toTarget = targetPos - launchPos;
                Vector3 horizontalToTarget = new Vector3(toTarget.x, 0f, toTarget.z);
                float horizontalDist = horizontalToTarget.magnitude;

                // A far target is aimed at a point maxAimRange away in its direction, so the shot
                // falls short along that line. The height difference still comes from the real
                // target.
                if (horizontalDist > maxAimRange)
                {
                    horizontalToTarget = horizontalToTarget.normalized * maxAimRange;
                    horizontalDist = maxAimRange;
                }

                // Under 1 cm horizontally there is no usable direction, and the flight-time
                // division would blow up, so aiming is given up and only the speed is scaled, to
                // match the gravity scaled above.
                if (horizontalDist < 0.01f)
                {
                    velocity = velocity * speedMultiplier;
                    return;
                }

                horizontalToTarget.Normalize();

                float heightDiff = toTarget.y;

                // The launch's own horizontal speed is kept and scaled, so only the direction and
                // the vertical part are recomputed. Example: 20 m/s × 1.5 = 30 m/s, 30 m away
                // gives T = 1 s, g = 9.81 × 2.25 ≈ 22.07, and a 1 m rise gives vy ≈ 1 + 11.04 =
                // 12.04.
                float horizontalSpeedBefore = new Vector3(velocityBefore.x, 0f, velocityBefore.z).magnitude;
                float gravity = __instance.m_gravity;

                float horizontalSpeed = horizontalSpeedBefore * speedMultiplier;
                // This floor keeps the division finite when the original launch had no horizontal
                // speed.
                if (horizontalSpeed < 0.01f) horizontalSpeed = 0.01f;

                // 비행시간 = 수평거리 / 수평 속력 (수평 등속 운동 가정)
                float timeToPoint = horizontalDist / horizontalSpeed;

                // 이 시점에 포물선이 목표 높이에 있으려면, 운동방정식
                // y(t) = y0 + vy*t - 0.5*g*t^2 을 t=T, y(T)=heightDiff로 푼다:
                //   vy = (heightDiff + 0.5*g*T^2) / T
                Vector3 newVelocity = horizontalToTarget * horizontalSpeed;
                newVelocity.y = (heightDiff + 0.5f * gravity * timeToPoint * timeToPoint) / timeToPoint;

                velocity = newVelocity;

                LogThrottled(owner, prefabName, velocityBefore, velocity, gravityBefore, gravity, horizontalDist, heightDiff);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[EliteLevels:투사체조준 실패] {ex}");
            }
        }

        /// <summary>소유자의 현재 타겟을 우선 사용하고, 없으면 가장 가까운 플레이어를 사용합니다.</summary>
        private static Character FindTarget(Character owner, float maxRange)
        {
            // The AI's current target wins even if it is not a player. Otherwise the nearest
            // player by owner position is used, and null is returned when there are no players.
            var baseAI = owner.GetComponent<BaseAI>();

            Character current = baseAI != null ? baseAI.GetTargetCreature() : null;
            if (current != null) return current;

            Character closest = null;
            float closestDist = float.MaxValue;

            foreach (var player in Player.GetAllPlayers())
            {
                float dist = Vector3.Distance(owner.transform.position, player.transform.position);

                if (dist < closestDist)
                {
                    closestDist = dist;
                    closest = player;
                }
            }

            return closest;
        }

        /// <summary>
        /// Logs at most once every 3 seconds per prefab name. All owners of the same prefab share
        /// one timestamp.
        /// </summary>
        private static void LogThrottled(Character owner, string prefabName, Vector3 before, Vector3 after, float gravityBefore, float gravityAfter, float? horizontalDist, float? heightDiff)
        {
            if (!EliteLevelsConfig.DebugLogging.Value) return;

            const float logCooldown = 3f; // 프리팹별 초
            float now = Time.time;

            if (s_lastLogTime.TryGetValue(prefabName, out float last) && now - last < logCooldown) return;

            s_lastLogTime[prefabName] = now;

            string aimInfo = horizontalDist.HasValue
                ? $", 수평거리={horizontalDist.Value:0.##}m, 높이차={heightDiff.Value:0.##}m"
                : "";

            Plugin.Log.LogInfo(
                $"[EliteLevels:투사체] {prefabName} 조준 적용{aimInfo} — 속도 {before.magnitude:0.##}→{after.magnitude:0.##}, " +
                $"중력 {gravityBefore:0.##}→{gravityAfter:0.##}");
        }
    }
}
