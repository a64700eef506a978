/*
 * Parses an INI-style text file from a resource into a flat dictionary and answers typed lookups
 * from it. The constructor reads the whole file once. Each getter lowercases the section and key,
 * rebuilds the "[section]key" string used at load time, and returns the stored text or its parsed
 * form. It returns the caller's fallback when the key is absent or the text does not parse.
 * Nothing re-reads the file, so edits take effect only in a new instance.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Config.Reader
{
    public class iniconfig
    {
        /// <summary>
        /// Keys are "[section]key" in lower case, while values keep their original case with
        /// surrounding whitespace trimmed.
        /// </summary>
        Dictionary<string, string> dict = new Dictionary<string, string>();

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {
            // When the file is missing or empty nothing is added, so every getter returns its
            // fallback.
            string data = API.LoadResourceFile(resourceName, file);

            if (data != null && data != "")
            {
                using (StringReader reader = new StringReader(data))
                {
                    string line;
                    // Pairs that appear before any section header are stored under "[]" plus the
                    // key.
                    string section = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length == 0)
                        {
                            continue;
                        }

                        // Only whole-line comments are skipped; a ';' after a value stays part of
                        // the value.
                        if (line.StartsWith(";"))
                        {
                            continue;
                        }

                        if (line.StartsWith("[") && line.Contains("]"))
                        {
                            // The section is the text between '[' and the first ']', trimmed, so
                            // "[ Licensing ] extra" gives "Licensing".
                            section = line.Substring(1, line.IndexOf(']') - 1).Trim();
                        }
                        else if (line.Contains("="))
                        {
                            // Only the first '=' splits the line, so "a=b=c" stores key "a" with
                            // value "b=c".
                            string key = line.Substring(0, line.IndexOf('=')).Trim();
                            string value = line.Substring(line.IndexOf('=') + 1).Trim();

                            string realKey = "[" + section + "]" + key;
                            realKey = realKey.ToLower();
                            if (dict.ContainsKey(realKey))
                            {
                                // Repeated keys get numbered suffixes. Because i starts at 1 and
                                // is pre-incremented, the second "[s]k" goes to "[s]k-2" and the
                                // third to "[s]k-3", while the first stays at "[s]k".
                                int i = 1;

                                while (true)
                                {
                                    string checkKey = realKey + "-" + (++i);
                                    if (!dict.ContainsKey(checkKey))
                                    {
                                        dict.Add(checkKey, value);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dict.Add(realKey, value);
                            }
                        }
                    }
                }
            }
        }

        public string GetStringValue(string section, string key, string fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();

            // Lookups match only the exact stored key, so a repeated entry is reached by passing
            // "k-2" as the key.
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                return dict["[" + section + "]" + key];
            }

            return fallBack;
        }

        public double GetDoubleValue(string section, string key, double fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();

            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // double.TryParse without a culture argument uses the current culture, and text
                // that fails to parse yields the fallback rather than an error.
                if (double.TryParse(dict["[" + section + "]" + key], out double value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }

            return fallBack;
        }

        public float GetFloatValue(string section, string key, float fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();

            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (float.TryParse(dict["[" + section + "]" + key], out float value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }

            return fallBack;
        }

        public int GetIntValue(string section, string key, int fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();

            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (int.TryParse(dict["[" + section + "]" + key], out int value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }

            return fallBack;
        }

        public bool GetBoolValue(string section, string key, bool fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();

            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // bool.TryParse accepts only "true" or "false" in any letter case, so values like
                // "1" or "yes" return the fallback.
                if (bool.TryParse(dict["[" + section + "]" + key], out bool value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }

            return fallBack;
        }
    }
}
