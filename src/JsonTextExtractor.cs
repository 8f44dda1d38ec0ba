/*
 * Collects every string value found under one top-level key of a JSON text, walking nested objects
 * and arrays depth first in document order. A missing key or a parse failure is written to the
 * console and gives an empty list instead of an exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

public class JsonTextExtractor
{
    public static List<string> GetAllTextValues(string jsonString, string key)
    {
        List<string> results = new List<string>();

        try
        {
            // DateParseHandling.None keeps date-like text as String tokens; otherwise it would be
            // parsed into Date tokens and CollectStrings would skip it.
            JObject jObject = JsonConvert.DeserializeObject<JObject>(jsonString, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

            // 检查 key 是否存在
            if (jObject.TryGetValue(key, out var valueToken))
            {
                // 收集所有字符串值
                CollectStrings(valueToken, results);
            }
            else
            {
                Console.WriteLine($"Key '{key}' not found.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error parsing JSON: {ex.Message}");
        }

        return results;
    }

    private static void CollectStrings(JToken token, List<string> strings)
    {
        // Only values are gathered, never property names, so an object with name = a gives just a.
        switch (token.Type)
        {
            case JTokenType.Object:
                foreach (JProperty property in token.Children<JProperty>())
                {
                    CollectStrings(property.Value, strings);
                }
                break;
            case JTokenType.Array:
                foreach (JToken item in token.Children())
                {
                    CollectStrings(item, strings);
                }
                break;
            case JTokenType.String:
                strings.Add(token.Value<string>());
                break;
            // Numbers, booleans, nulls and other token types add nothing to the list.
            default:
                break;
        }
    }
}
