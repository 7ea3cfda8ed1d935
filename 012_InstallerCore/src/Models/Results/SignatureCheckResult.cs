/*
 * Records whether an INF file's signature is correct, along with the error code from the signing
 * check.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Models.Results;

public class SignatureCheckResult
{
    public IInfFile? InfFile { get; set; }
    public bool IsSignedCorrectly { get; set; }
    public int SigningCheckErrorCode { get; set; }
}
