/*
 * Loads the mutation icons once, on the first GetSprite call, by walking every MutationType except
 * None, asking MutationHelper for its icon key and decoding the matching PNG embedded in the
 * assembly into a Sprite cached per type. A type with no key, no resource or an undecodable image
 * gets no cache entry, so GetSprite returns null for it and the caller shows a text label instead.
 * Errors inside LoadEmbedded are logged and turned into null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using HarmonyLib;
using UnityEngine;

namespace EliteLevels.Display
{
    /// <summary>
    /// 변칙 종류별 PNG 아이콘 로더.
    /// icon_xxx.png를 플러그인 DLL에 내장된 리소스에서 읽어 Sprite로 제공합니다.
    /// 파일이 누락되었거나 읽기 실패 시 null을 반환하여 호출부에서 텍스트 라벨로 대체합니다.
    /// </summary>
    internal static class MutationIcons
    {
        /// <summary>
        /// Holds only the sprites that loaded successfully; a missing entry means "use the text
        /// label".
        /// </summary>
        private static readonly Dictionary<MutationType, Sprite> s_cache = new Dictionary<MutationType, Sprite>();

        // Unity 버전에 따라 ImageConversion 클래스에 LoadImage(Texture2D, byte[]) 오버로드가 있음.
        // 컴파일 시 참조하면 버전에 따라 MissingMethodException 위험이 있어 리플렉션으로 런타임에 찾습니다.
        private static readonly System.Reflection.MethodInfo s_loadImageMethod =
            AccessTools.Method(typeof(ImageConversion), "LoadImage",
                new Type[] { typeof(Texture2D), typeof(byte[]) });

        internal static Sprite GetSprite(MutationType m)
        {
            if (!s_loaded) LoadAll();
            return s_cache.TryGetValue(m, out Sprite s) ? s : null;
        }

        private static bool s_loaded = false;

        private static void LoadAll()
        {
            // The flag is set before the loop, so a failed load is never retried and later calls
            // only read the cache.
            s_loaded = true;
            foreach (MutationType m in Enum.GetValues(typeof(MutationType)))
            {
                if (m == MutationType.None)
                    continue;
                string key = MutationHelper.GetIconKey(m);
                if (key == null)
                    continue;
                Sprite s = LoadEmbedded(key);
                if (s != null) s_cache[m] = s;
            }
            Plugin.Log.LogInfo($"[EliteLevels:아이콘] {s_cache.Count}/9개 로드됨.");
        }

        /// <summary>
        /// EliteLevels.dll 내장 리소스(EliteLevels.Assets.Icons.icon_xxx.png)에서 아이콘을 읽습니다.
        /// 리소스가 없거나 디코딩에 실패하면 null을 반환합니다.
        /// </summary>
        private static Sprite LoadEmbedded(string key)
        {
            try
            {
                string name = "EliteLevels.Assets.Icons.icon_" + key + ".png";
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                using (Stream s = asm.GetManifestResourceStream(name))
                {
                    if (s == null)
                    {
                        Plugin.Log.LogWarning($"[EliteLevels:아이콘] 리소스를 찾을 수 없음: {name}");
                        return null;
                    }

                    // Stream.Read can return fewer bytes than asked, so the loop keeps reading
                    // until the buffer is full; the break on 0 stops it if the stream ends early.
                    byte[] data = new byte[s.Length];
                    int off = 0;
                    while (off < data.Length)
                    {
                        int n = s.Read(data, off, data.Length - off);
                        if (n <= 0) break;
                        off += n;
                    }

                    if (s_loadImageMethod == null)
                    {
                        Plugin.Log.LogWarning("[EliteLevels:아이콘] ImageConversion.LoadImage(Texture2D, byte[]) 메서드를 찾을 수 없음.");
                        return null;
                    }

                    // The 2x2 size only starts the texture off, because LoadImage replaces it with
                    // the PNG's own dimensions.
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // The method is static, so the target is null; the boxed result is unboxed to
                    // bool.
                    bool ok = (bool)s_loadImageMethod.Invoke(null, new object[] { tex, data });
                    if (!ok)
                    {
                        Plugin.Log.LogWarning($"[EliteLevels:아이콘] PNG 디코딩 실패: {key}");
                        return null;
                    }

                    tex.filterMode = FilterMode.Bilinear;
                    // Using the width as pixels-per-unit makes every icon one unit wide whatever
                    // its resolution, for example 64px or 128px, with the pivot at the center.
                    return Sprite.Create(tex,
                        new Rect(0, 0, tex.width, tex.height),
                        new Vector2(0.5f, 0.5f),
                        tex.width);
                }
            }
            catch (Exception e)
            {
                // An exception only drops this icon, and LoadAll goes on with the rest.
                Plugin.Log.LogError($"[EliteLevels:아이콘로드 실패] {key} — {e}");
                return null;
            }
        }
    }
}
