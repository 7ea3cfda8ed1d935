/*
 * Reads one directive of a property-adding section in the GUID form, using positional values: 0 is
 * the category GUID, 1 the property id, 2 the type, 3 optional flags and 4 the value.
 * AddPropertySection uses Condition to choose which directives become these entries, and each
 * getter parses or reads its value on first use and caches it.
 */
using Installer.Core.Helpers;
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Utilities.Logging;
using System;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Property.AddProperty
{
    public class AddPropertyGuidEntry
    {
        #region Override constructors.

        private readonly DirectiveBase _directiveBase;
        public AddPropertyGuidEntry(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        #endregion
        // Condition to be met to add it to the section list.
        public static Predicate<DirectiveBase> Condition =>
              (DirectiveBase dir) =>
              {
                  // Accepts only unkeyed directives whose values 0, 1, 2 and 4 are all non-empty
                  // and whose value 0 passes GeneralHelpers.TryParseGuidNoOutput. Value 3 may be
                  // blank, so a five-value line with an empty fourth value still qualifies, while
                  // one with an empty third value does not.
                  return
                        string.IsNullOrEmpty(dir.Key)
                          && !string.IsNullOrEmpty(dir.Values?.ElementAtOrDefault(0) ?? string.Empty)
                          && !string.IsNullOrEmpty(dir.Values?.ElementAtOrDefault(1) ?? string.Empty)
                          && !string.IsNullOrEmpty(dir.Values?.ElementAtOrDefault(2) ?? string.Empty)
                          && !string.IsNullOrEmpty(dir.Values?.ElementAtOrDefault(4) ?? string.Empty)
                          && GeneralHelpers.TryParseGuidNoOutput(dir.Values?.ElementAtOrDefault(0) ?? string.Empty);
              };

        #region Properties

        private Guid? _propertyCategoryGuid;
        public Guid? PropertyCategoryGuid
        {
            get
            {
                if (_propertyCategoryGuid == null)
                {
                    // Guid.Parse throws on text that is not a GUID. Entries built by
                    // AddPropertySection have already passed Condition's GUID check on this same
                    // value.
                    _propertyCategoryGuid = Guid.Parse(_directiveBase.Values!.ElementAtOrDefault(0) ?? string.Empty);
                }
                return _propertyCategoryGuid;
            }
        }
        private string? _propertyPid;
        public string PropertyPid
        {
            get
            {
                return _propertyPid ??= _directiveBase.Values?.ElementAtOrDefault(1) ?? string.Empty;
            }
        }

        private string? _type;
        public string Type
        {
            get
            {
                return _type ??= _directiveBase.Values?.ElementAtOrDefault(2) ?? string.Empty;
            }
        }

        private int? _flags;
        public int? Flags
        {
            get
            {
                _flags ??= GetFlags();
                return _flags;
            }
        }
        private string? _value;
        public string Value
        {
            get
            {
                return _value ??= _directiveBase.Values?.ElementAtOrDefault(4) ?? string.Empty;
            }
        }

        #endregion

        private int? GetFlags()
        {
            try
            {
                // Value 3 is converted with Convert.ToInt32 in the base held by
                // Sections.Constants.PrefixedNumberBase. An empty value gives null, and unreadable
                // text is logged and also gives null. Because null means the flags are not yet
                // computed, such an entry repeats this parse, and any log entry, on every Flags
                // read.
                return !string.IsNullOrEmpty(_directiveBase.Values?.ElementAtOrDefault(3))
                    ? Convert.ToInt32(_directiveBase.Values?.ElementAtOrDefault(3), Sections.Constants.PrefixedNumberBase)
                    : null;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while getting flag for \"AddPropertyGuid\" entry.");
            }
            return null;
        }
    }
}
