/*
 * Exposes the INF file names listed on a CopyINF directive, which Condition matches without regard
 * to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Directives;

public class CopyINFDirective
{
    private readonly DirectiveBase _directiveBase;
    private ICollection<string> _externalInfFilesNames = new List<string>();

    public CopyINFDirective(DirectiveBase directiveBase)
    {
        _directiveBase = directiveBase;
    }

    public static Predicate<DirectiveBase> Condition =>
        (DirectiveBase dir) => dir.Key.Equals(Constants.CopyINFDirectiveKey, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Copies Values into a new list on first read and reuses that list while it is non-empty.
    /// </summary>
    public ICollection<string> ExternalInfFilesNames =>
        (_externalInfFilesNames is null or {Count: 0})
            ? (_externalInfFilesNames = _directiveBase.Values.ToList())
            : _externalInfFilesNames;
}
