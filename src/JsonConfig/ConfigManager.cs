/*
 * Keeps a string-keyed set of T objects that is read from one JSON file when the manager is built
 * and written back only when SaveConfigurations is called. Get, set and remove act on the
 * in-memory dictionary alone, so changes are lost unless they are saved. GetAllTextValues flattens
 * one stored object into a name-to-text map by walking its public properties through reflection,
 * joining nested property names with underscores.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NormeDor.Chip.JsonConfig
{
    public class ConfigManager<T> where T : class
    {
        private readonly string _configPath;
        private Dictionary<string, T> _configurations;

        /// <summary>
        /// Loading happens here, so a missing file gives an empty set, while a read or JSON parse
        /// failure is thrown from the constructor itself.
        /// </summary>
        public ConfigManager(string configPath)
        {
            _configPath = configPath;
            LoadConfigurations();
        }

        private void LoadConfigurations()
        {
            if (!File.Exists(_configPath))
            {
                _configurations = new Dictionary<string, T>();
                return;
            }

            var json = File.ReadAllText(_configPath);
            _configurations = JsonConvert.DeserializeObject<Dictionary<string, T>>(json);
        }

        public void SaveConfigurations()
        {
            var json = JsonConvert.SerializeObject(_configurations, Formatting.Indented);
            // Overwrites the whole file with the current dictionary, including entries that were
            // never changed.
            File.WriteAllText(_configPath, json);
        }

        public T GetConfiguration(string key)
        {
            // An unknown key gives null rather than an exception, which GetAllTextValues uses to
            // return an empty map.
            return _configurations.TryGetValue(key, out var config) ? config : null;
        }

        public void SetConfiguration(string key, T configuration)
        {
            // The indexer both adds and replaces, so setting an existing key overwrites the
            // earlier object.
            _configurations[key] = configuration;
        }

        public bool RemoveConfiguration(string key)
        {
            return _configurations.Remove(key);
        }

        public Dictionary<string, T> GetAllConfigurations()
        {
            // A shallow copy: callers can add or remove keys without touching the manager, but the
            // T objects inside are the same instances.
            return new Dictionary<string, T>(_configurations);
        }

        public Dictionary<string, string> GetAllTextValues(string key)
        {
            var config = GetConfiguration(key);
            if (config == null) return new Dictionary<string, string>();

            return ExtractTextValues(config);
        }

        private Dictionary<string, string> ExtractTextValues(object obj)
        {
            var result = new Dictionary<string, string>();
            // visited stops the walk from entering an object a second time, so an object graph
            // that refers back to itself ends instead of recursing forever.
            var visited = new HashSet<object>();

            ExtractTextValuesRecursive(obj, "", result, visited);
            return result;
        }

        private void ExtractTextValuesRecursive(object obj, string prefix, Dictionary<string, string> result, HashSet<object> visited)
        {
            if (obj == null || visited.Contains(obj)) return;

            visited.Add(obj);
            var type = obj.GetType();

            if (type == typeof(string))
            {
                // Only reached when the starting object is itself a string, because string
                // properties are stored in the property loop below.
                result[prefix.TrimEnd('_')] = obj.ToString();
            }
            else if (obj is IDictionary dict && dict.GetType().IsGenericType)
            {
                var keyType = dict.GetType().GetGenericArguments()[0];
                var valueType = dict.GetType().GetGenericArguments()[1];
                // Only generic dictionaries with string keys and string values are read, each
                // entry keyed as prefix plus dictionary key; for example a MarginRow property
                // holding top = 5 gives MarginRow_top = 5, and a null value becomes empty text.
                // Other generic dictionaries add nothing, and non-generic ones fall through to the
                // property walk.
                if (keyType == typeof(string) && valueType == typeof(string))
                {
                    foreach (DictionaryEntry entry in dict)
                    {
                        result[$"{prefix}{entry.Key}"] = entry.Value?.ToString() ?? string.Empty;
                    }
                }
            }
            else
            {
                // Strings and value types are stored through ToString, and any other object is
                // walked with the property name and an underscore added to the prefix; for example
                // Camera.Exposure = 5 gives the key Camera_Exposure. Properties that throw when
                // read, such as indexers that need arguments, are skipped by the catch.
                foreach (var property in type.GetProperties())
                {
                    try
                    {
                        var value = property.GetValue(obj);
                        // Null properties add no key at all, rather than an empty value.
                        if (value == null) continue;

                        var newPrefix = $"{prefix}{property.Name}_";
                        if (value is string || value.GetType().IsValueType)
                        {
                            result[newPrefix.TrimEnd('_')] = value.ToString();
                        }
                        else
                        {
                            ExtractTextValuesRecursive(value, newPrefix, result, visited);
                        }
                    }
                    catch (Exception)
                    {
                        // 忽略无法访问的属性
                        continue;
                    }
                }
            }
        }
    }
}
