/*
 * Exposes the directives of one DDInstall-style INF section as typed collections that are built
 * lazily. Each property reads the raw directive list from SectionBase, which the base class
 * supplies. It keeps the entries whose key matches, then either wraps each one in its directive
 * type or flattens its values into plain strings, and caches the result in a private field. A
 * cached collection is rebuilt whenever it is null or empty, so a section lacking a directive
 * rescans its directives on every read, while a non-empty result is never refreshed. Properties
 * need no call order between them, and each one owns its own cache field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    /// <summary>
    /// Has no construction logic of its own. SectionBase and InfFileInfo come from
    /// DDInstallSectionBase, and every getter below reads them.
    /// </summary>
    public class DDInstallSection : DDInstallSectionBase
    {
        /// <summary>
        /// Stays null until a DriverVer directive is found. While it is null, each read of
        /// DriverVer searches the section's directives again.
        /// </summary>
        private DriverVerDirective _driverVerDirective;
        /// <summary>
        /// Each collection field starts as an empty list, so the first read of its property sees
        /// Count 0 and builds the list from the section's directives. The same start state holds
        /// for every list field down to _excludeIdDirectives.
        /// </summary>
        private ICollection<CopyFilesDirective> _copyFilesDirectives = new List<CopyFilesDirective>();
        private ICollection<CopyINFDirective> _copyInfDirectives = new List<CopyINFDirective>();
        private ICollection<AddRegDirective> _addRegDirectives = new List<AddRegDirective>();
        private ICollection<AddServiceDirective> _addServiceDirectives = new List<AddServiceDirective>();
        private ICollection<AddPropertyDirective> _addPropertyDirectives = new List<AddPropertyDirective>();
        private ICollection<IncludeDirective> _includeDirectives = new List<IncludeDirective>();
        private ICollection<NeedsDirective> _needsDirectives = new List<NeedsDirective>();
        /// <summary>
        /// Null means not yet computed, or computed while the section had no directive list. Once a
        /// scan has run over an existing directive list, this holds true or false.
        /// </summary>
        private bool? _rebootDirective;
        private ICollection<DelFilesDirective> _delFilesDirectives = new List<DelFilesDirective>();
        private ICollection<RenFilesDirective> _renFilesDirectives = new List<RenFilesDirective>();
        private ICollection<DelRegDirective> _delRegDirectives = new List<DelRegDirective>();
        private ICollection<DelPropertyDirective> _delPropertyDirectives = new List<DelPropertyDirective>();
        private ICollection<FeatureScoreDirective> _featureScoreDirectives = new List<FeatureScoreDirective>();
        private ICollection<BitRegDirective> _bitRegDirectives = new List<BitRegDirective>();
        /// <summary>
        /// This and the other string lists hold raw directive values, flattened across every
        /// matching directive, rather than wrapped directive objects.
        /// </summary>
        private ICollection<string> _logConfigSectionsNames = new List<string>();
        private ICollection<string> _profileItemsSectionsNames = new List<string>();
        private ICollection<UpdateInisDirective> _updateInisDirectives = new List<UpdateInisDirective>();
        private ICollection<UpdateIniFieldsDirective> _updateIniFieldsDirectives = new List<UpdateIniFieldsDirective>();
        private ICollection<string> _ini2RegSectionsNames = new List<string>();
        private ICollection<string> _registryDllsSectionsNames = new List<string>();
        private ICollection<string> _unregisterDllsSectionsNames = new List<string>();
        /// <summary>
        /// Holds the raw values of every exclude-ID directive, gathered the same way as the string
        /// lists above.
        /// </summary>
        private ICollection<string> _excludeIdDirectives = new List<string>();

        /// <summary>
        /// Passes both arguments straight to the base. No directive is parsed here; parsing waits
        /// until a property is first read.
        /// </summary>
        public DDInstallSection(InfFileInfoSet infFileInfo, string sectionName) : base(infFileInfo, sectionName)
        {
        }
        
        /// <summary>
        /// Gives the first directive whose key equals the DriverVer key, wrapped in
        /// DriverVerDirective, or null when the section has none.
        /// </summary>
        public DriverVerDirective DriverVer
        {
            get
            {
                if (this._driverVerDirective == null)
                {
                    // The key comparison is ordinal, so it is case-sensitive. FirstOrDefault stops
                    // at the first match, so later DriverVer lines are ignored. If SectionBase or
                    // Directives is null, the ?. chain yields null.
                    var driverVerDirective = this.SectionBase?.Directives?.FirstOrDefault(dir => dir.Key.Equals(Directives.Constants.DriverVerDirectiveKey, StringComparison.Ordinal));
                    // Only a found directive is cached. When none exists, the getter returns null
                    // and searches again on the next read.
                    if (driverVerDirective != null)
                    {
                        this._driverVerDirective = new DriverVerDirective(driverVerDirective);
                    }
                }

                return this._driverVerDirective;
            }
        }
        
        public ICollection<CopyFilesDirective> CopyFilesDirectives
        {
            get
            {
                // This rebuild test is shared by every collection property below: a null or empty
                // cache means scan again. For example, a section with no CopyFiles entries scans
                // its directives on each read and stores a fresh empty list each time.
                if (this._copyFilesDirectives == null || this._copyFilesDirectives.Count == 0)
                {
                    // The static Condition filters raw directives before construction, so only
                    // matching entries are wrapped, and each one receives InfFileInfo. ToList
                    // materialises the query once, so later enumerations reuse the same objects
                    // instead of constructing new ones. If SectionBase or its Directives is null,
                    // the ?? operator stores an empty list rather than null.
                    this._copyFilesDirectives = this.SectionBase?.Directives?
                                                    .Where(dir => CopyFilesDirective.Condition(dir))
                                                    .Select(dir => new CopyFilesDirective(dir, this.InfFileInfo))
                                                    .Where(dir => dir != null).ToList()
                                                ?? new List<CopyFilesDirective>();
                }

                // The cached list itself is returned. Entries a caller adds stay in it, and once
                // it is non-empty they stop any later rebuild.
                return this._copyFilesDirectives;
            }
        }
        
        public ICollection<CopyINFDirective> CopyInfDirectives
        {
            get
            {
                if (this._copyInfDirectives == null || this._copyInfDirectives.Count == 0)
                {
                    // Each CopyINFDirective is built from the raw directive alone; unlike
                    // CopyFilesDirective, it gets no InfFileInfo. Section order is kept because
                    // Where and Select preserve it.
                    this._copyInfDirectives = this.SectionBase?.Directives?
                                                  .Where(dir => CopyINFDirective.Condition(dir))
                                                  .Select(dir => new CopyINFDirective(dir))
                    .Where(dir => dir != null).ToList()
                                              ?? new List<CopyINFDirective>();
                }

                return this._copyInfDirectives;
            }
        }
        
            /// <summary>
            /// Virtual, so a derived section can supply its own AddReg list. The base getter
            /// follows the same null-or-empty cache rule as the other properties.
            /// </summary>
            public virtual ICollection<AddRegDirective> AddRegDirectives
            {
                get
                {
                    if (this._addRegDirectives == null || this._addRegDirectives.Count == 0)
                    {
                        // Matching AddReg directives are wrapped with InfFileInfo in section
                        // order. A section with no directive list yields an empty list, which is
                        // rescanned on the next read.
                        this._addRegDirectives = this.SectionBase?
                                                     .Directives?
                                                     .Where(dir => AddRegDirective.Condition(dir))
                                                     .Select(dir => new AddRegDirective(dir, this.InfFileInfo))
                                                     .Where(dir => dir != null).ToList()
                                                 ?? new List<AddRegDirective>();
                    }

                    return this._addRegDirectives;
                }
            }

        public ICollection<AddServiceDirective> AddServiceDirectives
        {
            get
            {
                if (this._addServiceDirectives == null || this._addServiceDirectives.Count == 0)
                {
                    // Each matching AddService directive becomes one AddServiceDirective given
                    // InfFileInfo. For example, two AddService lines in the section give a
                    // two-element list in the same order.
                    this._addServiceDirectives = this.SectionBase?.Directives?
                                                     .Where(dir => AddServiceDirective.Condition(dir))
                                                     .Select(dir => new AddServiceDirective(dir, this.InfFileInfo))
                                                     .Where(dir => dir != null).ToList()
                                                 ?? new List<AddServiceDirective>();
                }

                return this._addServiceDirectives;
            }
        }
        
        public ICollection<AddPropertyDirective> AddProperty
        {
            get
            {
                if (this._addPropertyDirectives == null || this._addPropertyDirectives.Count == 0)
                {
                    // If SectionBase is null, the ?. chain ends there and ?? supplies an empty
                    // list. Each AddPropertyDirective receives InfFileInfo.
                    this._addPropertyDirectives = this.SectionBase?.Directives
                                                      .Where(dir => AddPropertyDirective.Condition(dir))
                                                      .Select(dir => new AddPropertyDirective(dir, this.InfFileInfo))
                                                      .Where(dir => dir != null).ToList()
                                                  ?? new List<AddPropertyDirective>();
                }

                return this._addPropertyDirectives;
            }
        }
        
        public ICollection<IncludeDirective> Include
        {
            get
            {
                if (this._includeDirectives == null || this._includeDirectives.Count == 0)
                {
                    // Include directives are wrapped from the raw directive alone, without
                    // InfFileInfo, and the result is cached like the other collections.
                    this._includeDirectives = this.SectionBase?.Directives?
                                                  .Where(dir => IncludeDirective.Condition(dir))
                                                  .Select(dir => new IncludeDirective(dir))
                                                  .Where(dir => dir != null).ToList()
                                              ?? new List<IncludeDirective>();
                }

                return this._includeDirectives;
            }
        }
        
        public ICollection<NeedsDirective> Needs
        {
            get
            {
                if (this._needsDirectives == null || this._needsDirectives.Count == 0)
                {
                    // Needs directives are likewise built without InfFileInfo. A section without a
                    // Needs line returns an empty list and is rescanned on every read.
                    this._needsDirectives = this.SectionBase?.Directives?
                                                .Where(dir => NeedsDirective.Condition(dir))
                                                .Select(dir => new NeedsDirective(dir))
                    .Where(dir => dir != null).ToList()
                                            ?? new List<NeedsDirective>();
                }

                return this._needsDirectives;
            }
        }
        
        public ICollection<DelFilesDirective> DelFiles
        {
            get
            {
                if (this._delFilesDirectives == null || this._delFilesDirectives.Count == 0)
                {
                    // As with CopyFiles, the type's static Condition selects entries before each
                    // DelFilesDirective is built with InfFileInfo.
                    this._delFilesDirectives = this.SectionBase?.Directives?
                                                   .Where(dir => DelFilesDirective.Condition(dir))
                                                   .Select(dir => new DelFilesDirective(dir, this.InfFileInfo))
                                                   .Where(dir => dir != null).ToList()
                                               ?? new List<DelFilesDirective>();
                }

                return this._delFilesDirectives;
            }
        }
        
        public ICollection<RenFilesDirective> RenFiles
        {
            get
            {
                if (this._renFilesDirectives == null || this._renFilesDirectives.Count == 0)
                {
                    // Each matching directive becomes one RenFilesDirective given InfFileInfo,
                    // kept in the section's order.
                    this._renFilesDirectives = this.SectionBase?.Directives?
                                                   .Where(dir => RenFilesDirective.Condition(dir))
                                                   .Select(dir => new RenFilesDirective(dir, this.InfFileInfo))
                                                   .Where(dir => dir != null).ToList()
                                               ?? new List<RenFilesDirective>();
                }

                return this._renFilesDirectives;
            }
        }
        
        public ICollection<DelRegDirective> DelReg
        {
            get
            {
                if (this._delRegDirectives == null || this._delRegDirectives.Count == 0)
                {
                    // A section with several DelReg lines yields one DelRegDirective per line,
                    // each built with InfFileInfo.
                    this._delRegDirectives = this.SectionBase?.Directives?
                                                 .Where(dir => DelRegDirective.Condition(dir))
                                                 .Select(dir => new DelRegDirective(dir, this.InfFileInfo))
                                                 .Where(dir => dir != null).ToList()
                                             ?? new List<DelRegDirective>();
                }

                return this._delRegDirectives;
            }
        }
        
        public ICollection<DelPropertyDirective> DelProperty
        {
            get
            {
                if (this._delPropertyDirectives == null || this._delPropertyDirectives.Count == 0)
                {
                    // Follows the same pattern. If SectionBase or Directives is null, an empty
                    // list is stored and the next read scans again.
                    this._delPropertyDirectives = this.SectionBase?.Directives?
                                                      .Where(dir => DelPropertyDirective.Condition(dir))
                                                      .Select(dir => new DelPropertyDirective(dir, this.InfFileInfo))
                                                      .Where(dir => dir != null).ToList()
                                                  ?? new List<DelPropertyDirective>();
                }

                return this._delPropertyDirectives;
            }
        }
        
        public ICollection<FeatureScoreDirective> FeatureScore
        {
            get
            {
                if (this._featureScoreDirectives == null || this._featureScoreDirectives.Count == 0)
                {
                    // FeatureScore directives are wrapped without InfFileInfo. A section with
                    // several matching lines keeps all of them in order.
                    this._featureScoreDirectives = this.SectionBase?.Directives?
                                                       .Where(dir => FeatureScoreDirective.Condition(dir))
                                                       .Select(dir => new FeatureScoreDirective(dir)).Where(dir => dir != null).ToList()
                                                   ?? new List<FeatureScoreDirective>();
                }

                return this._featureScoreDirectives;
            }
        }
        
        public ICollection<BitRegDirective> BitReg
        {
            get
            {
                if (this._bitRegDirectives == null || this._bitRegDirectives.Count == 0)
                {
                    // Each matching directive becomes a BitRegDirective given InfFileInfo, cached
                    // after the first non-empty build.
                    this._bitRegDirectives = this.SectionBase?.Directives?
                                                 .Where(dir => BitRegDirective.Condition(dir))
                                                 .Select(dir => new BitRegDirective(dir, this.InfFileInfo))
                                                 .Where(dir => dir != null).ToList()
                                             ?? new List<BitRegDirective>();
                }

                return this._bitRegDirectives;
            }
        }

            public ICollection<string> LogConfigSectionNames
            {
                get
                {
                    if (this._logConfigSectionsNames == null || this._logConfigSectionsNames.Count == 0)
                    {
                        // Keeps directives whose key ordinally equals the LogConfig key and
                        // flattens all their Values into one list. For example, two matching lines
                        // with values [A, B] and [C] give [A, B, C], and duplicate values are
                        // kept.
                        this._logConfigSectionsNames = this.SectionBase?
                                                           .Directives?
                                                           .Where(dir => dir.Key.Equals(Directives.Constants.LogConfigDirectiveKey, StringComparison.Ordinal))
                                                           .SelectMany(dir => dir.Values).ToList()
                                                       ?? new List<string>();
                    }

                    return this._logConfigSectionsNames;
                }
            }

            public ICollection<string> ProfileItemsSectionsNames
            {
                get
                {
                    if (this._profileItemsSectionsNames == null || this._profileItemsSectionsNames.Count == 0)
                    {
                        // Uses the same flattening as LogConfigSectionNames, but for the
                        // ProfileItems key. Values of every matching line are concatenated in
                        // section order.
                        this._profileItemsSectionsNames = this.SectionBase?
                                                              .Directives?
                                                              .Where(dir => dir.Key.Equals(Directives.Constants.ProfileItemsDirectiveKey, StringComparison.Ordinal))
                                                              .SelectMany(dir => dir.Values).ToList()
                                                          ?? new List<string>();
                    }

                    return this._profileItemsSectionsNames;
                }
            }
            
            public ICollection<UpdateInisDirective> UpdateInis
            {
                get
                {
                    if (this._updateInisDirectives == null || this._updateInisDirectives.Count == 0)
                    {
                        // Matching UpdateInis directives are wrapped with InfFileInfo. The cache
                        // is rebuilt only while it is null or empty.
                        this._updateInisDirectives = this.SectionBase?.Directives?
						                                 .Where(dir => UpdateInisDirective.Condition(dir))
                                                         .Select(dir => new UpdateInisDirective(dir, this.InfFileInfo))
                                                         .Where(dir => dir != null).ToList()
                                                     ?? new List<UpdateInisDirective>();
                    }

                    return this._updateInisDirectives;
                }
            }
            
            public ICollection<UpdateIniFieldsDirective> UpdateIniFields
            {
                get
                {
                    if (this._updateIniFieldsDirectives == null || this._updateIniFieldsDirectives.Count == 0)
                    {
                        // Matching UpdateIniFields directives are wrapped with InfFileInfo in
                        // section order.
                        this._updateIniFieldsDirectives = this.SectionBase?.Directives?
                                                              .Where(dir => UpdateIniFieldsDirective.Condition(dir))
                                                              .Select(dir => new UpdateIniFieldsDirective(dir, this.InfFileInfo)).Where(dir => dir != null).ToList()
                                                          ?? new List<UpdateIniFieldsDirective>();
                    }

                    return this._updateIniFieldsDirectives;
                }
            }
            
            public ICollection<string> Ini2RegSectionsNames
            {
                get
                {
                    if (this._ini2RegSectionsNames == null || this._ini2RegSectionsNames.Count == 0)
                    {
                        // Flattens the values of every directive whose key ordinally equals the
                        // Ini2Reg key. The key match is case-sensitive, so a key differing only in
                        // letter case is not collected.
                        this._ini2RegSectionsNames = this.SectionBase?
                                                         .Directives?
                                                         .Where(dir => dir.Key.Equals(Directives.Constants.Ini2RegDirectiveKey, StringComparison.Ordinal))
                                                         .SelectMany(dir => dir.Values).ToList()
                                                     ?? new List<string>();
                    }

                    return this._ini2RegSectionsNames;
                }
            }

            public ICollection<string> RegisterDllsSectionsNames
            {
                get
                {
                    if (this._registryDllsSectionsNames == null || this._registryDllsSectionsNames.Count == 0)
                    {
                        // Backed by _registryDllsSectionsNames. Values from every RegisterDlls
                        // directive are merged in section order.
                        this._registryDllsSectionsNames = this.SectionBase?
                                                              .Directives?
                                                              .Where(dir => dir.Key.Equals(Directives.Constants.RegisterDllsDirectiveKey, StringComparison.Ordinal))
                                                              .SelectMany(dir => dir.Values).ToList()
                                                          ?? new List<string>();
                    }

                    return this._registryDllsSectionsNames;
                }
            }
            
            public ICollection<string> UnregisterDllsSectionsNames
            {
                get
                {
                    if (this._unregisterDllsSectionsNames == null || this._unregisterDllsSectionsNames.Count == 0)
                    {
                        // Collects the values of every UnregisterDlls directive into one flat
                        // list. A section without one returns an empty list and rescans on the
                        // next read.
                        this._unregisterDllsSectionsNames = this.SectionBase?
                                                                .Directives?
                                                                .Where(dir => dir.Key.Equals(Directives.Constants.UnregisterDllsDirectiveKey, StringComparison.Ordinal))
                                                                .SelectMany(dir => dir.Values).ToList()
                                                            ?? new List<string>();
                    }

                    return this._unregisterDllsSectionsNames;
                }
            }
            
            public ICollection<string> ExcludeIDStrings
            {
                get
                {
                    if (this._excludeIdDirectives == null || this._excludeIdDirectives.Count == 0)
                    {
                        // Gathers the values of every exclude-ID directive into one flat list,
                        // keeping duplicates and section order.
                        this._excludeIdDirectives = this.SectionBase?
                                                        .Directives?
                                                        .Where(dir => dir.Key.Equals(Directives.Constants.ExcludeIDDirectiveKey, StringComparison.Ordinal))
                                                        .SelectMany(dir => dir.Values).ToList()
                                                    ?? new List<string>();
                    }

                    return this._excludeIdDirectives;
                }
            }
            
            /// <summary>
            /// Reports whether any directive carries the Reboot key; the directive's values are
            /// never inspected.
            /// </summary>
            public bool? Reboot
            {
                get
                {
                    // The ?? operator returns the cached value once it is non-null. Otherwise the
                    // Any result is stored and returned. When SectionBase or Directives is null,
                    // the expression yields null, which is stored as null, so the next read tries
                    // again. For example, a section without a Reboot line returns false, and later
                    // reads return that cached false without scanning.
                    return this._rebootDirective ?? (this._rebootDirective = this.SectionBase?.Directives?.Any(dir => dir.Key.Equals(Directives.Constants.RebootDirectiveKey, StringComparison.Ordinal)));
                }
            }
    }
}
