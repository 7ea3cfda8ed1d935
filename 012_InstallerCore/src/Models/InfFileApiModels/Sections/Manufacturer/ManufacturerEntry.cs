/*
 * Turns one Manufacturer directive of an INF file into its models sections, reading them lazily on
 * first access. The directive's first value names the base models section. The rest of its values
 * text, with that name removed, is split on commas into target OS decorations. ModelsSections
 * returns the base section, if it exists, followed by each decorated section that exists and has
 * content, named by joining the base name, ConstNames.Dot and the decoration. Results are cached
 * in fields, and read failures are logged rather than thrown.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Models.InfFileApiModels.Sections.Models;
using TextRemover = Installer.Core.Services.GeneralHelpers.TextHelpers.TextRemover;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using File = System.IO.File;

namespace Installer.Core.Models.InfFileApiModels.Sections.Manufacturer
{
    public class ManufacturerEntry
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        /// <summary>
        /// A null or empty cache means the value has not been computed yet, so an empty result is
        /// recomputed on every access.
        /// </summary>
        private string? _strKey;
        private string? _modelsSectionName;
        private ICollection<TargetOSVersion> _targetOsVersion = new List<TargetOSVersion>();
        private ICollection<ModelsSection> _modelsSections = new List<ModelsSection>();
        
        /// <summary>
        /// Both arguments are required; a null for either throws ArgumentNullException.
        /// </summary>
        public ManufacturerEntry(DirectiveBase? directiveBase, InfFileInfoSet? infFileInfo)
        {
            _directiveBase = directiveBase ?? throw new ArgumentNullException(nameof(directiveBase));
            _infFileInfo = infFileInfo ?? throw new ArgumentNullException(nameof(infFileInfo));
        }
        
        /// <summary>
        /// Read from the directive once and then cached.
        /// </summary>
        public string? StrKey => _strKey ??= _directiveBase?.Key;
        
        public ICollection<ModelsSection> ModelsSections
        {
            get
            {
                // A filled cache is reused. With no models section name there is nothing to look
                // up, so the empty list is returned.
                if (_modelsSections.Count != 0 || ModelsSectionName is null) return _modelsSections;
                
                try
                {
                    var sections = new List<ModelsSection>();
                    
                    // The undecorated section goes first, ahead of the OS-specific ones.
                    var generalModelsSection = TryFindGeneralModelsSection();
                    if (generalModelsSection != null)
                    {
                        sections.Add(generalModelsSection);
                    }
                    
                    // For a models section name Foo and a decoration X, the probed name is Foo,
                    // ConstNames.Dot and X joined in that order; sections that are missing or
                    // empty are skipped.
                    var modelsSectionsWithSpecificOSVersions = TargetOSVersions
                        .Select(ver => string.Join(ConstNames.Dot, ModelsSectionName, ver.TargetOSIdentifier))
                        .Where(DoesSectionExistAndIsNotEmpty)
                        .Select(n => InfFileSectionReader.GetInfSectionData(_infFileInfo, n, true))
                        .Select(s => new ModelsSection(s, _infFileInfo))
                        .ToList();
                    
                    sections.AddRange(modelsSectionsWithSpecificOSVersions);
                    
                    // Assigned only after every section is built, so an exception leaves the cache
                    // empty and the next access tries again.
                    _modelsSections = sections;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }

                return _modelsSections;
            }
        }

        /// <summary>
        /// The first directive value is taken as the base models section name.
        /// </summary>
        private string? ModelsSectionName => _modelsSectionName ??= _directiveBase?.Values?.ElementAtOrDefault(0);
        
        private ICollection<TargetOSVersion> TargetOSVersions
        {
            get
            {
                if (_targetOsVersion.Count != 0) return _targetOsVersion;

                try
                {
                    if (_directiveBase?.ValuesInString != null)
                    {
                        // Removing the section name from the full values text leaves the
                        // comma-separated list of target OS decorations.
                        var checkedValues = new TextRemover.TextRemover().RemoveStringFromString(_directiveBase?.ValuesInString, ModelsSectionName ?? string.Empty);

                        if (!string.IsNullOrEmpty(checkedValues))
                        {
                            var values = checkedValues.Split(',');
                            
                            // Only non-empty pieces that satisfy TargetOSVersion.Condition become
                            // TargetOSVersion objects; the other pieces are dropped without a log
                            // entry.
                            var targetOSs = values?
                                .Where(id => !string.IsNullOrEmpty(id))
                                .Where(id => TargetOSVersion.Condition(id))
                                .Select(id => new TargetOSVersion(id))
                                .ToList();

                            _targetOsVersion = targetOSs ?? new List<TargetOSVersion>();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }

                return _targetOsVersion;
            }
        }
        
        private ModelsSection? TryFindGeneralModelsSection()
        {
            if (ModelsSectionName == null) return null;
            if (InfFileSectionReader.IsSectionExist(_infFileInfo.InfHandle, ModelsSectionName) != true) return null;
            
            // An existing but empty section still yields a ModelsSection that carries only its
            // name; a non-empty one is read in full.
            return InfFileSectionReader.IsSectionEmpty(_infFileInfo.InfHandle, ModelsSectionName) == true
                ? new ModelsSection(new SectionBase { SectionName = ModelsSectionName }, _infFileInfo)
                : new ModelsSection(InfFileSectionReader.GetInfSectionData(_infFileInfo, ModelsSectionName, true), _infFileInfo);
        }

        /// <summary>
        /// A null answer from either check counts as a failure, so sections whose state is
        /// uncertain are skipped.
        /// </summary>
        private bool DoesSectionExistAndIsNotEmpty(string sectionName)
        {
            return InfFileSectionReader.IsSectionExist(_infFileInfo.InfHandle, sectionName) == true
                   && InfFileSectionReader.IsSectionEmpty(_infFileInfo.InfHandle, sectionName) == false;
        }
    }
}
