/*
 * Reports whether the manifest file can be found by asking the injected locator for its path and
 * treating a null or empty path as absent; the locator runs again on every read.
 */
using System;
using Installer.Core.Services.Locators.MupFileLocator;

namespace Installer.Core.Services.MupHelpers.MupFileExistenceChecker
{
    public class MupFileExistenceChecker : IMupFileExistenceChecker
    {
        private readonly IMupFileLocator _mupFileLocator;

        public MupFileExistenceChecker(IMupFileLocator mupFileLocator)
        {
            _mupFileLocator = mupFileLocator ?? throw new ArgumentNullException(nameof(mupFileLocator));
        }

        /// <summary>
        /// Checks that mup.xml file exists
        /// </summary>
        public bool MupFileExists => !string.IsNullOrEmpty(_mupFileLocator.Locate());
    }
}
