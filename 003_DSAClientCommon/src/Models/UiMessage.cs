/*
 * A message to show in the UI. Id, Category and Type come from the message enums; AppliesToType
 * says what kind of item the strings in AppliesToIds name. The hide fields are strings, and
 * nothing here parses them.
 */
using DSAClientCommon.Models.Enums;
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class UiMessage
    {
        public MessageIds? Id { get; set; }

        public MessageCategories? Category { get; set; }

        public MessageTypes? Type { get; set; }

        public string? Title { get; set; }

        public MessageMappingTypes? AppliesToType { get; set; }

        public List<string>? AppliesToIds { get; set; }

        public string? Description { get; set; }

        public string? ButtonText { get; set; }

        public string? ButtonLink { get; set; }

        public bool? IsHidden { get; set; }

        public string? HiddenDuration { get; set; }

        public string? HiddenUntil { get; set; }

        public bool? CanBeHidden { get; set; }
    }
}
