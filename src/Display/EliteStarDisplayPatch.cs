using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EliteLevels.Config;
using EliteLevels.Mutations.Effects;
using EliteLevels.Shared;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EliteLevels.Mutations;

namespace EliteLevels.Display
{
    /// <summary>
    /// Enemy HUD에 엘리트 별표시를 추가합니다.
    ///
    /// 동작:
    /// 1. UpdateHuds 후킹
    /// 2. m_huds 내부의 HudData.m_name.text에 별 suffix 추가
    /// 3. 바닐라 m_level2/m_level3 숨김
    /// </summary>
    [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.UpdateHuds))]
    internal static class EliteStarDisplayPatch
    {
        /// <summary>
        /// These read private members of EnemyHud by name. A member the game lacks leaves its field
        /// null, and the Postfix then exits early or skips that step.
        /// </summary>
        private static readonly FieldInfo s_hudsField =
            AccessTools.Field(typeof(EnemyHud), "m_huds");

        private static readonly Type s_hudDataType =
            AccessTools.Inner(typeof(EnemyHud), "HudData");

        private static readonly FieldInfo s_guiField =
            s_hudDataType != null ? AccessTools.Field(s_hudDataType, "m_gui") : null;

        private static readonly FieldInfo s_level2Field =
            s_hudDataType != null ? AccessTools.Field(s_hudDataType, "m_level2") : null;

        private static readonly FieldInfo s_level3Field =
            s_hudDataType != null ? AccessTools.Field(s_hudDataType, "m_level3") : null;

        private static readonly FieldInfo s_nameField =
            s_hudDataType != null ? AccessTools.Field(s_hudDataType, "m_name") : null;

        /// <summary>
        /// Keyed by each HUD's GUI object, so one health bar reuses a single icon Image across
        /// frames.
        /// </summary>
        private static readonly Dictionary<GameObject, Image> s_iconCache = new Dictionary<GameObject, Image>();

        [HarmonyPostfix]
        public static void Postfix(EnemyHud __instance)
        {
            // Errors are logged here and never reach EnemyHud.UpdateHuds.
            try
            {
                if (s_hudsField == null || s_guiField == null || s_nameField == null)
                    return;

                IDictionary huds = s_hudsField.GetValue(__instance) as IDictionary;
                if (huds == null)
                    return;

                foreach (DictionaryEntry entry in huds)
                {
                    Character character = entry.Key as Character;
                    object hudData = entry.Value;

                    if (character == null || hudData == null)
                        continue;

                    GameObject gui = s_guiField.GetValue(hudData) as GameObject;
                    // Inactive bars are skipped, so a bar hidden for stealth below gets no stars
                    // or icon on later passes while it stays inactive.
                    if (gui == null || !gui.activeSelf)
                        continue;

                    // 대상이 아닌 몬스터에는 별표를 붙이지 않음
                    if (!EliteEligibility.IsEligible(character))
                        continue;

                    // 스텔스 상태에서는 HUD 표시 숨김
                    if (EliteStealthVisual.IsHidden(character))
                    {
                        gui.SetActive(false);
                        continue;
                    }

                    // Level 1 shows nothing. Level 2 gives one star and level 3 gives two.
                    int starCount = character.GetLevel() - 1;
                    if (starCount <= 0)
                        continue;

                    // 바닐라 Lvl2/Lvl3 텍스트 숨김
                    RectTransform level2 = s_level2Field?.GetValue(hudData) as RectTransform;
                    RectTransform level3 = s_level3Field?.GetValue(hudData) as RectTransform;

                    level2?.gameObject.SetActive(false);
                    level3?.gameObject.SetActive(false);

                    TextMeshProUGUI nameText = s_nameField.GetValue(hudData) as TextMeshProUGUI;
                    if (nameText == null)
                        continue;

                    // Added to whatever name text UpdateHuds left in the label.
                    nameText.text += " " + EliteStarFormatter.BuildStarSuffix(starCount);

                    // Runs after the stars are added, so the text fallback yields "[Label] Name
                    // ★★".
                    UpdateMutationIcon(gui, nameText, MutationHelper.GetMutation(character));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[EliteLevels:별표시 실패] {e}");
            }
        }

        // 이름 라벨 앞에 변칙 아이콘(스프라이트). icon_xxx.png가 준비되지 않은 변칙은 텍스트 라벨로 대체.
        private static void UpdateMutationIcon(GameObject gui, TextMeshProUGUI nameText, MutationType mutation)
        {
            // Only hides an icon that already exists. No icon is created for bars that never need
            // one.
            if (!EliteLevelsConfig.ShowMutationIcons.Value || mutation == MutationType.None)
            {
                // 변칙이 없거나 아이콘 표시 비활성화면 캐시된 아이콘을 숨김
                if (s_iconCache.TryGetValue(gui, out Image hidden) && hidden != null)
                    hidden.gameObject.SetActive(false);
                return;
            }

            Color color = GetCategoryColor(MutationHelper.GetCategory(mutation));
            Sprite iconSprite = MutationIcons.GetSprite(mutation);

            if (iconSprite != null)
            {
                // 우선순위: 별도의 변칙 아이콘 PNG가 제공된 경우 스프라이트 표시
                Image iconImg = GetOrCreateIcon(gui, nameText);
                iconImg.sprite = iconSprite;
                iconImg.color = color;  // 카테고리 색 틴트: 같은 아이콘으로도 공격성/방어성 등 구분 가능
                iconImg.gameObject.SetActive(true);
                PositionIconBeforeText(iconImg.rectTransform, nameText);
            }
            else
            {
                // 후순위: 아이콘 리소스를 찾을 수 없는 경우 텍스트 라벨로 대체
                if (s_iconCache.TryGetValue(gui, out Image hidden) && hidden != null)
                    hidden.gameObject.SetActive(false);

                string hex = ColorUtility.ToHtmlStringRGB(color);
                // Added in front of the name, inside a color tag built from the category color.
                nameText.text = $"<color=#{hex}>[{MutationHelper.GetDisplayName(mutation)}]</color> " + nameText.text;
            }
        }

        private static Image GetOrCreateIcon(GameObject gui, TextMeshProUGUI nameText)
        {
            // The Unity null check also catches an Image whose object was destroyed, so a new one
            // is built for it.
            if (s_iconCache.TryGetValue(gui, out Image existing) && existing != null)
                return existing;

            GameObject iconObj = new GameObject("EliteLevels_MutationIcon",
                typeof(RectTransform), typeof(Image));
            // Sibling of the name text. worldPositionStays false keeps the new object's local
            // values.
            iconObj.transform.SetParent(nameText.transform.parent, false);
            // 이름 텍스트와 같은 부모를 공유하고, pivot은 중앙
            RectTransform rect = iconObj.GetComponent<RectTransform>();
            rect.pivot = new Vector2(0.5f, 0.5f);

            Image img = iconObj.GetComponent<Image>();
            // 파괴된 체력바(GUI)의 항목은 새 항목을 넣을 때 함께 지웁니다.
            foreach (GameObject dead in new List<GameObject>(s_iconCache.Keys))
                if (dead == null)
                    s_iconCache.Remove(dead);
            s_iconCache[gui] = img;
            return img;
        }

        // 이름 텍스트의 메쉬를 갱신한 뒤 첫 글자의 bottomLeft를 읽어 그 바로 왼쪽에 아이콘을 놓습니다.
        // 아이콘 크기는 첫 글자의 높이에 설정 배율을 곱해 정합니다.
        private static bool s_loggedOnce = false;

        private static void PositionIconBeforeText(RectTransform iconRect, TextMeshProUGUI nameText)
        {
            // Rebuilds the mesh so textInfo matches the text changed this frame. Without it the
            // icon would use stale glyph positions.
            nameText.ForceMeshUpdate();
            TMP_TextInfo textInfo = nameText.textInfo;
            // With no characters the icon keeps its previous size and position.
            if (textInfo == null || textInfo.characterCount == 0)
                return;

            TMP_CharacterInfo first = textInfo.characterInfo[0];
            float charHeight = first.ascender - first.descender;       // 첫 글자의 로컬 높이
            float scaleMul = EliteLevelsConfig.MutationIconScale.Value;
            // Example: glyph height 20, scale 1.5 and gap setting 1 give iconSize 30 and gap 5.
            // The icon center then sits 20 units left of the first glyph's left edge.
            float appliedScale = Mathf.Clamp(scaleMul, 0.3f, 3.0f);    // 설정값이 범위를 벗어나면 잘림
            float iconSize = charHeight * appliedScale;                // 별의 실제 높이에 비례하여 스케일됨(글자 옆에서 커짐)
            float gap = charHeight * 0.25f * EliteLevelsConfig.MutationIconGap.Value;

            // 아이콘 중심: 첫 글자 왼쪽 끝에서 (아이콘 반폭 + 간격)만큼 왼쪽, 세로는 글자 박스의 중앙
            float localX = first.bottomLeft.x - (iconSize / 2f + gap);
            float localY = (first.ascender + first.descender) / 2f;
            // Logs only once per session, even if the settings change later.
            if (!s_loggedOnce && EliteLevelsConfig.DebugLogging.Value)
            {
                // 진단용: 별 폰트 크기와 설정값이 실제로 계산값에 반영되는지 확인
                s_loggedOnce = true;
                Plugin.Log.LogInfo($"[EliteLevels:아이콘] 글자높이={charHeight:F2}, Scale={scaleMul:F2}" +
                    (scaleMul != appliedScale ? $"(범위밖→{appliedScale:F2}로 자름)" : "") +
                    $", 계산된 아이콘크기={iconSize:F2}, 첫글자 대비 아이콘중심 로컬X차이={(localX - first.bottomLeft.x):F2}");
            }

            // 첫 글자 높이에 비례한 정사각형 크기로 고정
            iconRect.sizeDelta = new Vector2(iconSize, iconSize);

            // 이름 텍스트의 로컬 좌표를 월드 좌표로 변환해 transform.position에 직접 넘깁니다.
            // RectTransform.position is in world space, hence the TransformPoint.
            iconRect.position = nameText.transform.TransformPoint(new Vector3(localX, localY, 0f));
        }

        private static Color GetCategoryColor(MutationCategory category)
        {
            string hex;
            switch (category)
            {
                case MutationCategory.Offensive: hex = EliteLevelsConfig.ColorOffensive.Value; break;
                case MutationCategory.Defensive: hex = EliteLevelsConfig.ColorDefensive.Value; break;
                case MutationCategory.Movement:  hex = EliteLevelsConfig.ColorMovement.Value;  break;
                default:                         hex = EliteLevelsConfig.ColorSpecial.Value;   break;
            }

            // A color string that does not parse falls back to white.
            return ColorUtility.TryParseHtmlString(hex, out Color color) ? color : Color.white;
        }
    }
}
