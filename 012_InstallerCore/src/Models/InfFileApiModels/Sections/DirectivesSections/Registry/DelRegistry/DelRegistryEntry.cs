/*
 * Exposes one delete-registry directive by position: root, subkey and value name at 0 to 2,
 * numeric flags at 3 and a single value at 4. Missing text fields become empty strings and are
 * cached after first read. ToString joins all five fields into one line.
 */
using System.Text;
using System.Globalization;
using System;
using System.Linq;

using Installer.Core.Models.InfFileApiModels.Directives;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.DelRegistry;

public class DelRegistryEntry(DirectiveBase directiveBase)
{
	private readonly DirectiveBase _directiveBase = directiveBase;

	// VALUES (Indices)
	private string? _regRoot;
	private string? _subKey;
	private string? _valueEntryName;
	private int? _flags;
	private string? _value;

	public string RegRoot => _regRoot ??= _directiveBase.Values?.ElementAtOrDefault(0) ?? string.Empty;

	public string SubKey => _subKey ??= _directiveBase.Values?.ElementAtOrDefault(1) ?? string.Empty;

	public string ValueEntryName => _valueEntryName ??= _directiveBase.Values?.ElementAtOrDefault(2) ?? string.Empty;

	public int? Flags
	{
		get
		{
			if (_flags != null) return _flags;
			
			var flagsStr = _directiveBase.Values?.ElementAtOrDefault(3);
			if (string.IsNullOrEmpty(flagsStr))
			{
				_flags = null;
				return null;
			}

			// An empty or missing flags item returns null. Otherwise the text is converted using
			// Constants.PrefixedNumberBase, and any conversion error propagates to the caller.
			_flags = Convert.ToInt32(flagsStr, Constants.PrefixedNumberBase);
			return _flags;
		}
	}

	/// <summary>
	/// Only the fifth item is read, and any later items in the directive are ignored.
	/// </summary>
	public string Value => _value ??= _directiveBase.Values?.ElementAtOrDefault(4) ?? string.Empty;

	public override string ToString()
	{
		var sb = new StringBuilder();

		sb.Append("RegRootType = ");
		sb.Append(RegRoot ?? string.Empty);
		sb.Append(", SubKey = ");
		sb.Append(SubKey ?? string.Empty);
		sb.Append(", ValueEntryName = ");
		sb.Append(ValueEntryName ?? string.Empty);
		sb.Append(", Flags = ");
		sb.Append($"{Flags?.ToString(CultureInfo.InvariantCulture) ?? string.Empty}");
		sb.Append(", Value = ");
		sb.Append(Value ?? string.Empty);

		return sb.ToString();
	}
}
