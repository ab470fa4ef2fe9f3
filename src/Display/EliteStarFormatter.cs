using EliteLevels.Config;

namespace EliteLevels.Display
{
    /// <summary>
    /// 엘리트 별 suffix를 생성합니다.
    /// 최대 5개까지 별을 모두 표시합니다.
    /// 6개 이상은 ★×6 등으로 숫자 표시합니다.
    /// </summary>
    internal static class EliteStarFormatter
    {
        internal static string BuildStarSuffix(int stars)
        {
            // Up to 5 stars are drawn one by one. Example: 7 becomes "★×7".
            string starText = stars <= 5
                ? new string('★', stars)
                : $"★×{stars}";

            string color = GetColor(stars);

            return $"<color={color}>{starText}</color>";
        }
        /// <summary>
        /// 1–2 stars use tier 1, 3–4 tier 2, 5–6 tier 3 and 7 or more tier 4. The value goes into
        /// the color tag as written.
        /// </summary>
        private static string GetColor(int stars)
        {
            if (stars <= 2) return EliteLevelsConfig.ColorTier1.Value;
            if (stars <= 4) return EliteLevelsConfig.ColorTier2.Value;
            if (stars <= 6) return EliteLevelsConfig.ColorTier3.Value;
            return EliteLevelsConfig.ColorTier4.Value;
        }
    }
}
