/*
 * Holds one parsed directive: its section, key and values, with a null value collection replaced
 * by an empty list. It compares by value over the key and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class DirectiveBase
    {
        private string? _valuesInString;

        public DirectiveBase(string sectionName, string key, ICollection<string> values)
        {
            SectionName = sectionName;
            Key = key;
            Values = values ?? new List<string>();
        }

        public string? SectionName { get; set; }

        public string Key { get; }

        public ICollection<string> Values { get; }

        /// <summary>
        /// Get a strings of values joined together using a comma.
        /// </summary>
        public string ValuesInString => _valuesInString ??= string.Join(',', Values ?? new List<string>());

        /// <summary>
        /// SectionName plays no part in equality or hashing. Both the value sequence and the joined
        /// string must match. Values ["a,b"] and ["a","b"] both join to "a,b" and so hash alike,
        /// but SequenceEqual tells them apart.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var directive = (DirectiveBase)obj;

            return (Key?.Equals(directive.Key, StringComparison.Ordinal) ?? false) &&
                   (Values?.SequenceEqual(directive.Values) ?? false) &&
                   (ValuesInString?.Equals(directive.ValuesInString, StringComparison.Ordinal) ?? false);
        }

        public override int GetHashCode()
        {
            return Tuple.Create(Key, ValuesInString).GetHashCode();
        }
    }
}
