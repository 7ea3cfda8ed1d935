/*
 * Builds the typed view of an add-registry section. It filters the section's directives through
 * AddRegistryEntry.Condition and wraps each match, computing the list on first access.
 */
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.AddRegistry;

/// <summary>
/// [AddRegistry]
/// </summary>
public class AddRegistrySection(SectionBase sectionBase)
{
	private readonly SectionBase _sectionBase = sectionBase;
	private string? _sectionName;
	private ICollection<AddRegistryEntry> _addRegistryEntries = new List<AddRegistryEntry>();

	public string SectionName => _sectionName ??= _sectionBase.SectionName;

	public ICollection<AddRegistryEntry> AddRegistryEntries
	{
		get
		{
			// The list is rebuilt whenever it is empty, so a section with no matching directives
			// is filtered again on each access. A null Directives yields an empty list.
			if ((_addRegistryEntries?.Count ?? 0) <= 0)
			{
				_addRegistryEntries = _sectionBase.Directives?
					                      .Where(dir => AddRegistryEntry.Condition(dir))
					                      .Select(dir => new AddRegistryEntry(dir))
					                      .Where(entry => entry != null)
					                      .ToList()
				                      ?? [];
			}

			return _addRegistryEntries!;
		}
	}
}
