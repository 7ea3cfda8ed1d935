/*
 * A named setting value that can nest child settings through Values, forming a tree.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace DSAClientCommon.Models
{
    public class ClientSetting
    {
        public string? Name { get; set; }

        public string? Value { get; set; }

        public string? TranslatedValue { get; set; }

        public List<ClientSetting>? Values { get; set; }

        /// <summary>
        /// Uses default serializer options, so the output uses PascalCase names.
        /// </summary>
        public string ToJson()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
