/*
 * Looks up connection settings by key from the connectionStrings section of a setting file. The
 * first GetConStringInfo call loads every add element into a static dictionary. Later calls reuse
 * that dictionary, so edits to the file are not picked up for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using MelvoZa.Form.DbProvider.Models;

namespace MelvoZa.Form.DbProvider.APIs
{
    /// <summary>
    /// Reads the connectionStrings of _config/eform/setting.config (under the current directory) once.
    /// </summary>
    public static class ConStringApi
    {
        private static Dictionary<string, ConStringInfo> _conStrings;

        /// <summary>
        /// The entry named key; an unknown key or provider gives ProviderType.Unknown, never null.
        /// </summary>
        public static ConStringInfo GetConStringInfo(string key)
        {
            if (_conStrings == null)
            {
                _conStrings = Load();
            }
            ConStringInfo info;
            // A null key skips the lookup, because Dictionary.TryGetValue throws on a null key.
            if (key != null && _conStrings.TryGetValue(key, out info))
            {
                return info;
            }
            return new ConStringInfo { Key = key, ProviderType = ProviderType.Unknown };
        }

        private static Dictionary<string, ConStringInfo> Load()
        {
            var conStrings = new Dictionary<string, ConStringInfo>();
            string path = Path.Combine(Directory.GetCurrentDirectory(), "_config", "eform", "setting.config");
            foreach (XElement add in XDocument.Load(path).Descendants("connectionStrings").Elements("add"))
            {
                ProviderType providerType;
                // providerName is matched to ProviderType ignoring case, so "mysql" and "MySql"
                // both parse. A missing or unmatched name gives Unknown.
                if (!Enum.TryParse((string)add.Attribute("providerName"), true, out providerType))
                {
                    providerType = ProviderType.Unknown;
                }
                string key = (string)add.Attribute("name");
                // TryAdd keeps the first entry of a repeated name and drops the later ones.
                conStrings.TryAdd(key, new ConStringInfo
                {
                    Key = key,
                    ProviderType = providerType,
                    ConnectionString = (string)add.Attribute("connectionString")
                });
            }
            return conStrings;
        }
    }
}
