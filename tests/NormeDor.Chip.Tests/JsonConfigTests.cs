/*
 * Tests three things: ConfigManager saving and reloading typed entries and flattening them to
 * text, VisionConfig reading a vision file of several types, and JsonTextExtractor collecting the
 * strings below one key.
 */
using System.Collections.Generic;
using System.IO;
using NormeDor.Chip.JsonConfig;
using Xunit;

namespace NormeDor.Chip.Tests
{
    public class JsonConfigTests
    {
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public Item Inner { get; set; }
            public Dictionary<string, string> Tags { get; set; }
        }

        [Fact]
        public void ConfigManagerLoadsSetsSavesAndReloads()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("cfg").FullName, "items.json");
            var m = new ConfigManager<Item>(path);
            // Before anything is saved, an unknown key gives null.
            Assert.Null(m.GetConfiguration("a"));

            m.SetConfiguration("a", new Item { Name = "x", Count = 3, Inner = new Item { Name = "y" }, Tags = new Dictionary<string, string> { ["k"] = "v" } });
            m.SaveConfigurations();

            // A fresh manager on the same path shows the values came from the file.
            var again = new ConfigManager<Item>(path);
            Assert.Equal(3, again.GetConfiguration("a").Count);
            var text = again.GetAllTextValues("a");
            Assert.Equal("x", text["Name"]);
            Assert.Equal("3", text["Count"]);
            // Nested values are flattened with an underscore between names: Inner.Name becomes
            // Inner_Name and the dictionary key k becomes Tags_k. Numbers come back as text.
            Assert.Equal("y", text["Inner_Name"]);
            Assert.Equal("v", text["Tags_k"]);
            Assert.Empty(again.GetAllTextValues("missing"));
        }

        [Fact]
        public void VisionConfigReadsEveryTypeOfAVisionFile()
        {
            string json = "{ \"typeA\": { \"test_mode\": \"1\", \"mp\": { \"x\": \"5\" } }, \"typeB\": { \"chip_row\": \"7\" } }";
            var v = Newtonsoft.Json.JsonConvert.DeserializeObject<VisionConfig>(json);

            // Type names keep the order in which they appear in the file.
            Assert.Equal(new List<string> { "typeA", "typeB" }, v.GetAllTypeNames());
            var a = v.GetAllTextValues("typeA");
            // Keys such as test_mode and chip_row come back as TestMode and ChipRow, while the
            // nested mp keeps its own name as the prefix of mp_x.
            Assert.Equal("1", a["TestMode"]);
            Assert.Equal("5", a["mp_x"]);
            Assert.Equal("7", v.GetAllTextValues("typeB")["ChipRow"]);
        }

        [Fact]
        public void JsonTextExtractorCollectsNestedStringsAndSurvivesBadJson()
        {
            string json = "{ \"k\": { \"a\": \"one\", \"n\": 2, \"list\": [ \"two\", { \"b\": \"three\" } ] }, \"other\": \"no\" }";
            // Only the strings below k are collected, in document order, descending into the list
            // and its object. The number 2 and the string under other are left out.
            Assert.Equal(new List<string> { "one", "two", "three" }, JsonTextExtractor.GetAllTextValues(json, "k"));
            Assert.Empty(JsonTextExtractor.GetAllTextValues("{ not json", "k"));
        }

        [Fact]
        public void JsonTextExtractorKeepsADateLikeString()
        {
            // Newtonsoft by default parses a string like this as a date, which would change its
            // text; the test expects it back exactly as written.
            Assert.Equal(new List<string> { "2024-05-01T12:00:00" }, JsonTextExtractor.GetAllTextValues("{ \"k\": [ \"2024-05-01T12:00:00\" ] }", "k"));
        }
    }
}
