/*
 * Reads one directive of a property-deleting section in the named form: value 0 is the property
 * name, value 2 optional flags and value 4 a value, and each is read on first use and cached.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using System;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Property.DelProperty
{
    public class DelPropertyNameEntry
    {
        #region Override constructors.

        private readonly DirectiveBase _directiveBase;
        public DelPropertyNameEntry(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        #endregion
        // Condition to be met to add it to the section list.
        public static Predicate<DirectiveBase> Condition =>
              (DirectiveBase dir) =>
              {
                  // Requires only an unkeyed directive with a non-empty value 0, so every
                  // directive that meets DelPropertyGuidEntry.Condition also meets this one.
                  return
                        string.IsNullOrEmpty(dir.Key)
                          && !string.IsNullOrEmpty(dir.Values?.ElementAtOrDefault(0));
              };

        #region Properties

        private string? _propertyName;
        public string PropertyName
        {
            get
            {
                return _propertyName ??= _directiveBase.Values?.ElementAtOrDefault(0) ?? string.Empty;
            }
        }

        private int? _flags;
        public int? Flags
        {
            get
            {
                // Flags come from value 2 here, not value 3 as in the other property entries. The
                // conversion has no try block, so malformed text throws, and an empty value leaves
                // null to be read again next time.
                if (_flags == null)
                {
                    var flagsString = _directiveBase.Values?.ElementAtOrDefault(2);
                    if (string.IsNullOrEmpty(flagsString))
                    {
                        _flags = null;
                        return _flags;
                    }
                    _flags = Convert.ToInt32(flagsString, Sections.Constants.PrefixedNumberBase);
                }
                return _flags;
            }
        }
        private string? _value;
        public string Value
        {
            get
            {
                return _value ??= _directiveBase.Values!.ElementAtOrDefault(4) ?? string.Empty;
            }
        }

        #endregion
    }
}
