/*
 * Maps every directive of a delete-registry section to a DelRegistryEntry. The list is built on
 * first access and kept once it is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.DelRegistry;

/// <summary>
/// [DelRegistry]
/// </summary>
public class DelRegistrySection(SectionBase sectionBase)
{
	private readonly SectionBase _sectionBase = sectionBase;

	private string? _sectionName;

	private ICollection<DelRegistryEntry> _delRegistryEntries = new List<DelRegistryEntry>();

	public string SectionName => _sectionName ??= _sectionBase.SectionName;

	public ICollection<DelRegistryEntry> DelRegistryEntries
	{
		get
		{
			if ((_delRegistryEntries?.Count ?? 0) <= 0)
				_delRegistryEntries = GetDelRegistryEntries();

			return _delRegistryEntries!;
		}
	}

	private ICollection<DelRegistryEntry> GetDelRegistryEntries()
	{
		try
		{
			// Directives is used without a null check, so a null list makes Select throw
			// ArgumentNullException. The catch below logs it and returns an empty list instead.
			var delRegistryEntries = _sectionBase.Directives
				.Select(dir => new DelRegistryEntry(dir))
				.Where(entry => entry != null)
				.ToList();

			return delRegistryEntries ?? [];
		}
		catch (Exception ex)
		{
			Logger.Exception(ex);
		}

		return [];
	}
}
