/*
 * Wraps each directive of an INI-update section in an UpdateInisEntry, with no filtering and no
 * exception handling.
 */
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.UpdateIni;

public class UpdateInisSection(SectionBase sectionBase)
{
	private readonly SectionBase _sectionBase = sectionBase;

	private string? _sectionName;

	private ICollection<UpdateInisEntry> _updateIniEntries = new List<UpdateInisEntry>();

	public string SectionName => _sectionName ??= _sectionBase.SectionName;

	public ICollection<UpdateInisEntry> UpdateIniEntries
	{
		get
		{
			// The list is built on first access and rebuilt whenever it is empty. A null
			// Directives gives an empty list.
			if (_updateIniEntries == null || _updateIniEntries.Count == 0)
			{
				_updateIniEntries = _sectionBase.Directives?
					                    .Select(dir => new UpdateInisEntry(dir))
					                    .ToList()
				                    ?? [];
			}

			return _updateIniEntries;
		}
	}
}
