/*
 * Loads a packaged asset by path as text, as parsed Xml or as raw bytes, choosing the branch by
 * comparing T with each supported type. Each branch opens the path through GameActivity.I.Assets
 * and swallows any exception, so a missing or unreadable asset yields null instead of throwing.
 */
using System;

namespace Velleza
{
    /// <summary>
    /// 문자열 또는 바이트 배열 형태로 파일을 로드하는 유틸리티
    /// </summary>
    public static class Asset
    {
        /// <summary>
        /// id에 해당하는 파일 경로에서 지정한 타입으로 파일을 로드
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public static T Load<T>(string path)
        {
            if (typeof(T) == typeof(string))
            {
                string output = null;
                try
                {
                    using (var sr = new System.IO.StreamReader(GameActivity.I.Assets.Open(path)))
                    {
                        output = sr.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                }

                // Going through object lets the value be cast to T, which C# does not allow
                // directly from string; a failed read returns null here.
                return (T)(object)output;

            }
            else if (typeof(T) == typeof(Xml))
            {
                Xml output = null;
                try
                {
                    using (var sr = new System.IO.StreamReader(GameActivity.I.Assets.Open(path)))
                    {
                        output = Xml.Parse(sr.ReadToEnd());
                    }
                }
                catch (Exception)
                {
                }
                return (T)(object)output;
            }
            else if (typeof(T) == typeof(byte[]))
            {
                byte[] result = null;
                try
                {
                    using (var sr = new System.IO.StreamReader(GameActivity.I.Assets.Open(path)))
                    {
                        using (var ms = new System.IO.MemoryStream())
                        {
                            // The raw base stream is copied, so the bytes skip the reader's text
                            // decoding.
                            sr.BaseStream.CopyTo(ms);
                            result = ms.ToArray();
                        }
                    }
                   
                }
                catch (Exception)
                {
                }
                return (T)(object)result;
            }
            // Any other T gets its default, which is null for reference types, and no file is
            // opened.
            return default(T);
        }
    }
}
