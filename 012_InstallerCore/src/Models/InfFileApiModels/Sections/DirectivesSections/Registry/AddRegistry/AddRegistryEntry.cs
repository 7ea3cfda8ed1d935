/*
 * Wraps one positional directive from an add-registry section and exposes its fields by index:
 * root at 0, subkey at 1, value name at 2, flags at 3, and every later item as a data value. Each
 * property reads the directive on first access and caches the result in a backing field, so later
 * changes to the directive's Values are not seen.
 */
using System.Text;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.InfFileApiModels.Directives;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.AddRegistry;

public class AddRegistryEntry(DirectiveBase directiveBase)
{
	private readonly DirectiveBase _directiveBase = directiveBase;

	// VALUES (Indices)
	private string? _regRoot;
	private string? _subKey;
	private string? _valueEntryName;
	private int? _flags;

	private ICollection<string> _values = new List<string>();
	
	/// <summary>
	/// Matches directives that have no key and at least three values. For example, values [HKLM,
	/// Software\App, Name] pass, while [HKLM, Software\App] fail.
	/// </summary>
	public static Predicate<DirectiveBase> Condition =>
		dir => string.IsNullOrEmpty(dir.Key) &&
		       (dir.Values?.Count > 2);

	/// <summary>
	/// ElementAtOrDefault yields null when the directive has too few values. A null result is not
	/// cached, so the lookup repeats on each access.
	/// </summary>
	public string RegRoot => _regRoot ??= _directiveBase.Values?.ElementAtOrDefault(0);

	public string SubKey => _subKey ??= _directiveBase.Values?.ElementAtOrDefault(1);

	public string ValueEntryName => _valueEntryName ??= _directiveBase.Values?.ElementAtOrDefault(2);

	public int? Flags
	{
		get
		{
			if (_flags != null) return _flags;
			
			var flagStr = _directiveBase.Values?.ElementAtOrDefault(3);
			if (string.IsNullOrEmpty(flagStr))
			{
				_flags = null;
				return null;
			}

			// Convert.ToInt32 throws FormatException or OverflowException on text it cannot
			// convert, and the exception escapes the getter.
			_flags = Convert.ToInt32(flagStr, Constants.PrefixedNumberBase);
			return _flags;
		}
	}

	// Remaining arguments are the add-registry values, with environment variables expanded.
	public ICollection<string> Values
	{
		get
		{
			// An empty list looks the same as one not yet computed. A directive with four or fewer
			// values is therefore re-scanned on every access. With six values, items 4 and 5
			// become the data, each with environment variables expanded.
			if (_values == null || _values.Count == 0)
			{
				var subValues = _directiveBase.Values;
				_values = subValues?.Skip(4)
					.ToList()
					.Select(Environment.ExpandEnvironmentVariables)
					.ToList()
					?? new List<string>();
			}
			
			return _values ?? [];
		}
	}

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
		sb.Append(", Values = ");
		sb.Append(string.Join(' ', Values ?? new List<string>()));

		return sb.ToString();
	}
}
