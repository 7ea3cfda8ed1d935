using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using TELVIRIX.Common;

namespace TELVIRIX.Detection;

/// <summary>
///     Base class for all detectors.
/// </summary>
internal abstract class BaseDetector
{
    /// <summary>
    ///     Determines if the detection vendor is available.
    /// </summary>
    public abstract bool DetectorVendorAvailable { get; }

    /// <summary>
    ///     Attempts to detect a game.
    /// </summary>
    /// <param name="args">(Optional) The arguments to pass to the detection method.</param>
    public abstract DetectionResult? Detect(string args);

    /// <summary>
    ///     Attempts to confirm the detection of a game.
    /// </summary>
    /// <param name="args">(Optional) The arguments to pass to the detection method.</param>
    public virtual DetectionResult? ConfirmDetection(string args)
    {
        Logger.Info("Confirming detection");
        return Detect(args);
    }

    /// <summary>
    ///     Gets the icon for the game.
    /// </summary>
    /// <param name="executableLocations">The executable locations.</param>
    /// <returns>A byte array of the icon.</returns>
    public virtual byte[]? GetIcon(List<string> executableLocations)
    {
        byte[]? resIcon = null;
        try
        {
            if (executableLocations.Count == 0)
            {
                return null;
            }

            //Use first executable found
            using Icon? sysIcon = Icon.ExtractIcon(executableLocations[0], 0, 256);
            if (sysIcon == null)
            {
                return null;
            }

            using Bitmap png = sysIcon.ToBitmap();
            using var ms = new MemoryStream();
            png.Save(ms, ImageFormat.Png);
            resIcon = ms.ToArray();
            Logger.Verbose("Icon extracted successfully");
        }
        catch (Exception e)
        {
            Logger.Error("Unable to extract app icon " + e.Message);
        }

        return resIcon;
    }
}
