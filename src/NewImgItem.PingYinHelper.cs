/*
 * Converts Chinese text to pinyin: either the full spelling or the first letter of each character,
 * upper-cased. Both public methods pass each character through GetSpell and join the results.
 * GetSpell takes the NPinyin reading, and when that reading's first character is a valid Chinese
 * character to the Microsoft converter, it uses the converter's first non-empty pinyin instead.
 * Any exception is written to the console and gives an empty string.
 */
namespace NormeDor.Chip
{
    public partial class NewImgItem
    {
        public class PingYinHelper
        {
            private static System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("GB2312");
            /// <summary>
            /// 获取汉字拼音（全拼）
            /// </summary>
            /// <param name="strChinese"></param>
            /// <returns></returns>
            public static string ConvertToAllSpell(string strChinese)
            {
                try
                {
                    // Empty input skips the loop and returns an empty string; null input throws on
                    // Length, which the catch turns into an empty string.
                    if (strChinese.Length != 0)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        for (int i = 0; i < strChinese.Length; i++)
                        {
                            var chr = strChinese[i];
                            sb.Append(GetSpell(chr));
                        }
                        return sb.ToString().ToUpper();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("全拼转化出错！" + ex.Message);
                }
                return string.Empty;
            }/// <summary>
             /// 获取汉字拼音(首字母)
             /// </summary>
             /// <param name="strChinese"></param>
             /// <returns></returns>
            public static string GetFirstSpell(string strChinese)
            {
                try
                {
                    if (strChinese.Length != 0)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        for (int i = 0; i < strChinese.Length; i++)
                        {
                            var chr = strChinese[i];
                            // Takes only the first character of each spelling. A character whose
                            // spelling is empty throws here, and the catch then empties the whole
                            // result.
                            sb.Append(GetSpell(chr)[0]);
                        }
                        return sb.ToString().ToUpper();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("首字母转化出错！" + ex.Message);
                }
                return string.Empty;
            }

            private static string GetSpell(char chr)
            {
                string pinYin = NPinyin.Pinyin.GetPinyin(chr);
                //PinyinHelper 转换多音字会有错误！
                bool isChineseChar = Microsoft.International.Converters.PinYinConverter.ChineseChar.IsValidChar(pinYin[0]);
                // Only a reading that starts with a valid Chinese character goes to the Microsoft
                // converter; other readings are returned as NPinyin gave them.
                if (isChineseChar)
                {
                    Microsoft.International.Converters.PinYinConverter.ChineseChar cc = new Microsoft.International.Converters.PinYinConverter.ChineseChar(pinYin[0]);

                    foreach (string py in cc.Pinyins)
                    {
                        if (!string.IsNullOrEmpty(py))
                        {
                            // Drops the trailing tone digit, so "ZHONG1" becomes "ZHONG".
                            return py.Remove(py.Length - 1, 1);
                        }
                    }
                }
                return pinYin;
            }
        }
    }
}
