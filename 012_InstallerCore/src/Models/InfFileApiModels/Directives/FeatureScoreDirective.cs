using System;
using System.Globalization;
using System.Linq;
using Installer.Core.Helpers;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    /// <summary>
    /// The FeatureScore directive supplies a 2-hex-digit feature score
    /// for an INF. System devices automatically installed during
    /// initial system setup look at the feature score values in order
    /// to decide which driver to install in a situation where
    /// there is more than one matching device driver for a device.
    /// </summary>
    public class FeatureScoreDirective
    {
        private readonly DirectiveBase _directiveBase;
        private int? _featureScore;

        public FeatureScoreDirective(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                dir.Key.Equals(Constants.FeatureScoreDirectiveKey, StringComparison.Ordinal) &&
                dir.Values?.Count == 1 &&
                dir.Values?.ElementAtOrDefault(0)?.TryParseHexNoOutput() == true;

        public int? FeatureScore =>
            _featureScore ??=
                int.Parse(
                    s: _directiveBase.Values?.ElementAtOrDefault(0),
                    style: NumberStyles.HexNumber,
                    provider: default);
    }
}
