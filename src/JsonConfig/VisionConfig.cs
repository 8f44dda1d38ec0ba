/*
 * Describes per-type vision settings read from JSON with Newtonsoft. VisionConfig keeps each
 * top-level JSON member as a raw token keyed by type name and turns one into a TypeConfig only
 * when asked, so every GetTypeConfig call builds a fresh object and edits to it are kept only by
 * passing it back to SetTypeConfig. TypeConfig maps JSON names onto properties, holding most
 * settings as text and some groups as string maps. Both classes can list a config as name and
 * value pairs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;

namespace NormeDor.Chip.JsonConfig
{
    /// <summary>
    /// Every scalar setting is typed as string, so values are held as text and callers convert them
    /// where they need numbers; the JsonProperty names are the exact JSON keys, which differ from
    /// the C# names.
    /// </summary>
    public class TypeConfig
    {
        [Newtonsoft.Json.JsonProperty("test_mode")]
        public string TestMode { get; set; }

        [Newtonsoft.Json.JsonProperty("need_double_check")]
        public string NeedDoubleCheck { get; set; }

        [Newtonsoft.Json.JsonProperty("data_path")]
        public string DataPath { get; set; }

        [Newtonsoft.Json.JsonProperty("QR_NCC_Template_Path")]
        public string QRNccTemplatePath { get; set; }

        [Newtonsoft.Json.JsonProperty("QR_ROI_Path")]
        public string QrRoiPath { get; set; }

        [Newtonsoft.Json.JsonProperty("Chip_Template_Path")]
        public string ChipTemplatePath { get; set; }

        [Newtonsoft.Json.JsonProperty("QR_Offset_X")]
        public string QrOffsetX { get; set; }

        [Newtonsoft.Json.JsonProperty("QR_Offset_Y")]
        public string QrOffsetY { get; set; }

        [Newtonsoft.Json.JsonProperty("String_Offset_X")]
        public string StringOffsetX { get; set; }

        [Newtonsoft.Json.JsonProperty("String_Offset_Y")]
        public string StringOffsetY { get; set; }

        [Newtonsoft.Json.JsonProperty("pad_w")]
        public string PadWidth { get; set; }

        [Newtonsoft.Json.JsonProperty("pad_h")]
        public string PadHeight { get; set; }

        [Newtonsoft.Json.JsonProperty("region_layout")]
        public string RegionLayout { get; set; }

        [Newtonsoft.Json.JsonProperty("chip_row")]
        public string ChipRow { get; set; }

        [Newtonsoft.Json.JsonProperty("chip_col")]
        public string ChipColumn { get; set; }

        /// <summary>
        /// Grouped settings are string-to-string maps; VisionConfig.GetAllTextValues flattens each
        /// one under its JSON name plus an underscore.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("margin_row")]
        public Dictionary<string, string> MarginRow { get; set; }

        [Newtonsoft.Json.JsonProperty("margin_col")]
        public Dictionary<string, string> MarginColumn { get; set; }

        [Newtonsoft.Json.JsonProperty("auto_identification_chip")]
        public string AutoIdentificationChip { get; set; }

        [Newtonsoft.Json.JsonProperty("match_threshold")]
        public string MatchThreshold { get; set; }

        [Newtonsoft.Json.JsonProperty("region_offset_grid")]
        public Dictionary<string, string> RegionOffsetGrid { get; set; }

        [Newtonsoft.Json.JsonProperty("mp")]
        public Dictionary<string, string> Mp { get; set; }

        [Newtonsoft.Json.JsonProperty("region_origin")]
        public Dictionary<string, string> RegionOrigin { get; set; }

        [Newtonsoft.Json.JsonProperty("offset_start_end")]
        public Dictionary<string, string> OffsetStartEnd { get; set; }

        [Newtonsoft.Json.JsonProperty("offset_row_col_values")]
        public Dictionary<string, string> OffsetRowColValues { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, object> AllProperties => GetProperties();

        private Dictionary<string, object> GetProperties()
        {
            var properties = new Dictionary<string, object>();
            var type = GetType();

            // AllProperties is skipped by name as well as by its JsonIgnore attribute, since
            // reading it here would call this method again.
            foreach (var prop in type.GetProperties())
            {
                // 跳过 AllProperties 和带有 JsonIgnore 特性的属性
                if (prop.Name == nameof(AllProperties) ||
                    prop.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>() != null)
                    continue;

                var value = prop.GetValue(this);
                // Null settings are left out, so a key appears only for properties holding a
                // value; values are returned as their own objects, strings or dictionaries, not
                // converted to text.
                if (value != null)
                    properties[prop.Name] = value;
            }

            return properties;
        }
    }

    public class VisionConfig
    {
        /// <summary>
        /// Newtonsoft puts every JSON member that matches no property into this map; VisionConfig
        /// has no other serializable properties, so every top-level key lands here with its token
        /// and is written back as a top-level member on save.
        /// </summary>
        [Newtonsoft.Json.JsonExtensionData]
        public Dictionary<string, JToken> TypeConfigs { get; set; }

        public TypeConfig GetTypeConfig(string typeName)
        {
            if (TypeConfigs != null && TypeConfigs.ContainsKey(typeName))
            {
                // ToObject builds a new TypeConfig each time, and changing it leaves the stored
                // token as it was.
                return TypeConfigs[typeName].ToObject<TypeConfig>();
            }
            // Returns null both when nothing was loaded and when the type name is unknown.
            return null;
        }

        public void SetTypeConfig(string typeName, TypeConfig config)
        {
            if (TypeConfigs == null)
                TypeConfigs = new Dictionary<string, JToken>();

            // Stores a token copy of config at this moment and replaces any entry with the same
            // name; later changes to the same object are not seen unless it is set again.
            TypeConfigs[typeName] = JToken.FromObject(config);
        }

        public List<string> GetAllTypeNames()
        {
            // Gives an empty list rather than null when no config was loaded.
            return TypeConfigs?.Keys.ToList() ?? new List<string>();
        }

        public Dictionary<string, string> GetAllTextValues(string typeName)
        {
            var result = new Dictionary<string, string>();
            var config = GetTypeConfig(typeName);
            if (config == null) return result;

            // 获取所有字符串类型的字段
            var stringProperties = config.GetType().GetProperties()
                .Where(p => p.PropertyType == typeof(string));

            // Keys here are the C# property names, for example TestMode rather than test_mode, and
            // null or empty strings are skipped.
            foreach (var prop in stringProperties)
            {
                var value = prop.GetValue(config) as string;
                if (!string.IsNullOrEmpty(value))
                {
                    result[prop.Name] = value;
                }
            }

            // 获取Dictionary类型的字段中的字符串值
            AddDictionaryValues(config.MarginRow, "margin_row_", result);
            AddDictionaryValues(config.MarginColumn, "margin_col_", result);
            AddDictionaryValues(config.RegionOffsetGrid, "region_offset_grid_", result);
            AddDictionaryValues(config.Mp, "mp_", result);
            AddDictionaryValues(config.RegionOrigin, "region_origin_", result);
            AddDictionaryValues(config.OffsetStartEnd, "offset_start_end_", result);
            AddDictionaryValues(config.OffsetRowColValues, "offset_row_col_values_", result);

            // Dictionary entries are keyed by JSON name plus key, unlike the scalar keys above, so
            // a margin_row entry named top becomes margin_row_top.
            return result;
        }

        private void AddDictionaryValues(Dictionary<string, string> dictionary, string prefix, Dictionary<string, string> result)
        {
            if (dictionary == null) return;
            foreach (var kvp in dictionary)
            {
                // A later entry with the same combined key replaces an earlier one, and null
                // values are copied as null, unlike the scalar loop which drops empty text.
                result[prefix + kvp.Key] = kvp.Value;
            }
        }
    }
}
