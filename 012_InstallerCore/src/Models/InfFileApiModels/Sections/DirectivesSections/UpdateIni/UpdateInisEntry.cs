/*
 * Reads one INI-update directive by position: file name, section name, old entry and new entry at
 * indices 0 to 3, and flags at 4. Each field is cached after first access.
 */
using System;
using System.Linq;

using Installer.Core.Helpers;
using Installer.Core.Models.InfFileApiModels.Directives;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.UpdateIni;

public class UpdateInisEntry(DirectiveBase directiveBase)
{
	private readonly DirectiveBase _directiveBase = directiveBase;

	// VALUES (Indices)
	private string? _iniFileName;
	private string? _iniSectionName;
	private string? _oldIniEntryName;
	private string? _newIniEntryName;
	private int? _flags;

	public string IniFileName => _iniFileName ??= _directiveBase.Values?.ElementAtOrDefault(0) ?? string.Empty;

	public string IniSectionName => _iniSectionName ??= _directiveBase.Values?.ElementAtOrDefault(1) ?? string.Empty;

	public string OldIniEntryName => _oldIniEntryName ??= _directiveBase.Values?.ElementAtOrDefault(2) ?? string.Empty;

	public string NewIniEntryName => _newIniEntryName ??= _directiveBase.Values?.ElementAtOrDefault(3) ?? string.Empty;

	public int? Flags
	{
		get
		{
			if (_flags != null) return _flags;
			
			var flagStr = _directiveBase.Values?.ElementAtOrDefault(4);
			// Flags are null both when the item is missing and when
			// GeneralHelpers.TryParseIntNoOutput rejects the text. Text rejected here never
			// reaches Convert.ToInt32.
			if (string.IsNullOrEmpty(flagStr) || !GeneralHelpers.TryParseIntNoOutput(flagStr))
			{
				_flags = null;
				return null;
			}

			_flags = Convert.ToInt32(flagStr, Constants.PrefixedNumberBase);
			return _flags;
		}
	}
}
