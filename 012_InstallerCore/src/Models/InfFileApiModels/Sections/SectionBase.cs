/*
 * Models an INF section as a name plus its directives. Equality needs the same runtime type, an
 * ordinal name match and directives equal in the same order.
 */
using Installer.Core.Models.InfFileApiModels.Directives;

namespace Installer.Core.Models.InfFileApiModels.Sections;

public class SectionBase
{
    public SectionBase()
    {
        SectionName = string.Empty;
        Directives = new List<DirectiveBase>();
    }

    public SectionBase(string sectionName, ICollection<DirectiveBase>? directives)
    {
        SectionName = sectionName;
        // Each directive is rebuilt carrying this section's name, so directives taken from another
        // section are re-tagged. A null collection gives an empty list.
        Directives = directives?.Select(dir => new DirectiveBase(sectionName, dir.Key, dir.Values)).ToList() ??
                     new List<DirectiveBase>();
    }

    public string SectionName { get; set; }
    public ICollection<DirectiveBase> Directives { get; set; }

    public override bool Equals(object? obj)
    {
        if (obj is null || GetType() != obj.GetType()) return false;

        var secBase = (SectionBase)obj;

        // SequenceEqual depends on order, so the same directives listed in a different order make
        // the sections unequal.
        return SectionName is not null && SectionName.Equals(secBase.SectionName, StringComparison.Ordinal) &&
               Directives?.SequenceEqual(secBase.Directives) is true;
    }

    public override int GetHashCode()
    {
        // Only the name is hashed, which stays consistent with Equals because equal sections share
        // a name.
        return SectionName?.GetHashCode(StringComparison.Ordinal) ?? 0;
    }
}
