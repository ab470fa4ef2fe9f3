using System;
using EliteLevels.Config;
using UnityEngine;

namespace EliteLevels.Leveling
{
    internal static class EliteWorldLevel
    {
        /// <summary>
        /// Every mode's result is clamped to 0–8.
        /// </summary>
        internal const int MaxWorldLevel = 8;

        /// <summary>
        /// 별 결정·표시 경로가 공유하는 유일한 월드 레벨 계산. 모드 로직을 한곳에 둬서 "별을 굴릴 때의 월드 레벨"과 "보여주는 표"가 어긋나지 않게 한다.
        /// </summary>
        internal static int Compute(Heightmap.Biome biome, Vector3 pos)
        {
            switch (EliteLevelsConfig.WorldLevelMode.Value)
            {
                case EliteWorldLevelMode.Fixed:
                    return Clamp(EliteLevelsConfig.FixedWorldLevel.Value);
                case EliteWorldLevelMode.BossesKilled:
                    return Clamp(EliteLevelDecider.CountDefeatedBosses());
                case EliteWorldLevelMode.Distance:
                    // pos.magnitude is the full 3D distance from the world origin, height
                    // included.
                    return Clamp(ComputeByDistance(pos.magnitude));
                default:
                    return Clamp(ComputeFluid(biome));
            }
        }

        /// <summary>
        /// 원점으로부터의 거리가 설정된 경계값을 몇 개 넘었는지로 월드 레벨을 정한다.
        /// </summary>
        private static int ComputeByDistance(float distance)
        {
            int level = 0;
            // Thresholds are read in order and counting stops at the first one not reached. For
            // example, [1000,2500,4000] at 3000 gives 2.
            for (int i = 0; i < EliteLevelsConfig.DistanceForWorldLevel.Length; i++)
            {
                if (distance >= EliteLevelsConfig.DistanceForWorldLevel[i].Value) level = i + 1;
                else break;
            }
            return level;
        }

        // 보스 진행 순서대로 나열한 바이옴 체인. 체인 밖 바이옴은 월드 레벨 1로 본다.
        private static readonly Heightmap.Biome[] Chain = { Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth };

        /// <summary>
        /// 진행형 월드 레벨. 현재 진행 단계와 바이옴의 체인 위치 차이로 정한다.
        /// </summary>
        private static int ComputeFluid(Heightmap.Biome biome)
        {
            // Biomes outside the chain get 1 and Meadows always gets 0.
            int idx = Array.IndexOf(Chain, biome);
            if (idx < 0) return 1;
            if (idx == 0) return 0;

            int progress = GetCurrentProgressionIndex();
            // Example: with progress at Mountain (3), Swamp (2) gives 2, Mountain gives 1, and
            // Plains (4) is ahead of progress and gives 3.
            int clearedIdx = progress - idx;
            if (clearedIdx < 0) return 3;
            return clearedIdx + 1;
        }

        // 체인에서 클리어 키가 아직 없는 첫 단계. 모두 클리어했으면 마지막 단계.
        private static int GetCurrentProgressionIndex()
        {
            // The first missing key ends the scan even if later keys are set.
            for (int i = 0; i < Chain.Length; i++)
            {
                // 클리어 키가 없는 바이옴은 진행에 기여하지 않는다.
                string key = EliteLevelsConfig.GetBiomeClearedKey(Chain[i]);
                if (string.IsNullOrEmpty(key)) continue;

                bool hasKey = ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(key);
                if (!hasKey) return i;
            }
            // When every key is set, progress is the last chain stage.
            return Chain.Length - 1;
        }

        private static int Clamp(int level) => Mathf.Clamp(level, 0, MaxWorldLevel);
    }
}
