/*
 * Turns a bit-registry section into a list of BitRegistryEntry objects, one per directive with no
 * filtering. The list is built on first access and kept while it is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.BitRegistry;

/// <summary>
/// [BitReg]
/// </summary>
public class BitRegistrySection(SectionBase sectionBase)
{
	private readonly SectionBase _sectionBase = sectionBase;

	private string? _sectionName;

	private ICollection<BitRegistryEntry> _bitRegistryEntries = new List<BitRegistryEntry>();

	/// <summary>
	/// Accepts a section only when it has a non-empty name and at least one directive. This static
	/// predicate is not applied anywhere inside this class.
	/// </summary>
	public static Predicate<SectionBase> Condition =>
		sec => !string.IsNullOrEmpty(sec.SectionName) && (sec.Directives?.Count > 0);

	public string SectionName => _sectionName ??= _sectionBase?.SectionName;

	public ICollection<BitRegistryEntry> BitRegistryEntries
	{
		get
		{
			if ((_bitRegistryEntries?.Count ?? 0) <= 0)
				_bitRegistryEntries = GetBitRegistryEntries();

			return _bitRegistryEntries!;
		}
	}

	private ICollection<BitRegistryEntry> GetBitRegistryEntries()
	{
		try
		{
			// Any exception while building the list is logged with the section name and turned
			// into an empty list. The next read of BitRegistryEntries then tries again.
			return _sectionBase.Directives?
				       .Select(dir => new BitRegistryEntry(dir))
				       .Where(entry => entry != null)
				       .ToList()
				   ?? [];
		}
		catch (Exception ex)
		{
			Logger.Exception(ex, $"Something went wrong while getting \"BitRegistry\" entries. Section name = \"{SectionName ?? "NULL"}\".");
		}

		return [];
	}
}
