/*
 * Reads INF files through the Windows Setup API and asks the driver store about them. OpenInfFile
 * gives a handle. GetLineCount and FindFirstLine place an INFCONTEXT at a section, and
 * FindNextLine moves it forward. GetSectionLine turns each line into a DirectiveBase, with field 0
 * as the key and fields 1..n as the values. CloseInfFile must release the handle afterwards, and
 * every context depends on that handle staying open. Other helpers check an INF's signature, find
 * its driver store location and published name, and read or set the process-wide non-interactive
 * flag. Most wrappers log failures and return zero, empty or false, but the argument checks,
 * VerifyInfFile and the line-walking calls can throw.
 */
namespace Installer.Core.WindowsApi.SetupApi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Installer.Core.Models.InfFileApiModels.Directives;
    using Installer.Core.Utilities.Logging;

    /// <summary>
    /// Setup API.
    /// </summary>
    public static class SetupApi
    {
        /* Constants for GetLasterrorCode method. */

        /// <summary>
        /// Constant of "data area is to small" error.
        /// </summary>
        public const Int32 DataAreaIsTooSmall = 122;

        /// <summary>
        /// Constant of "element is not found".
        /// </summary>
        public const Int32 ElementNotFound = 1168;

        /// <summary>
        /// Constant of "when your are out of memory".
        /// </summary>
        public const Int32 CannotFindEnoughFreeResources = 12;

        /// <summary>
        /// Constant of "reboot is necessary" code.
        /// </summary>
        public const Int32 DeviceRebootRequiredCode = 14;

        /// <summary>
        /// Constant of "no problem in device in devmgr" code.
        /// </summary>
        public const Int32 DeviceNoProblemCode = 0;

        /* Setup API constants. */
        private const Int32 InfStyleNone = 0x00000000;
        /// <summary>
        /// Combined with InfStyleWin4 in OpenInfFile so SetupOpenInfFile accepts either INF style;
        /// the two are separate bits, so the OR passes 3.
        /// </summary>
        private const Int32 InfStyleOldNt = 0x00000001;
        private const Int32 InfStyleWin4 = 0x00000002;

        /// <summary>
        /// Compared with the handle from SetupOpenInfFile after widening it to Int64, so an
        /// all-ones handle matches at both 32-bit and 64-bit pointer widths.
        /// </summary>
        private const Int32 InvalidHandleValue = -1; // WinDef.h
        /// <summary>
        /// Padding character GetStringField uses to build a string of the required length for the
        /// native call to write into; the pad value itself is never part of the result.
        /// </summary>
        private const Char EmptyChar = ' ';
        private const Int32 LINE_LEN = 256;                 // https://msdn.microsoft.com/en-us/library/windows/desktop/ff549788(v=vs.85).aspx
        private const Int32 MAX_INF_SECTION_NAME_LENGTH = 255;
        private const Int32 MAX_INF_STRING_LENGTH = 4096;   // https://msdn.microsoft.com/en-us/library/windows/desktop/ff544212(v=vs.85).aspx
        private const Int32 MAX_INSTALLWIZARD_DYNAPAGES = 20; // https://msdn.microsoft.com/en-us/library/windows/desktop/ff549788(v=vs.85).aspx
        private const Int32 MAX_INSTRUCTION_LEN = 256;      // https://msdn.microsoft.com/en-us/library/windows/desktop/ff549788(v=vs.85).aspx
        private const Int32 MAX_LABEL_LEN = 30;             // https://msdn.microsoft.com/en-us/library/windows/hardware/ff561003(v=vs.85).aspx
        /// <summary>
        /// Fixed length, in characters, of each inline string in SP_INF_SIGNER_INFO; changing it
        /// changes the marshaled size that VerifyInfFile writes into CbSize.
        /// </summary>
        private const Int32 MAX_PATH = 260;                 // https://msdn.microsoft.com/en-us/library/windows/desktop/aa363785(v=vs.85).aspx
        private const Int32 MAX_SERVICE_NAME_LEN = 256;     // https://msdn.microsoft.com/en-us/library/windows/desktop/ff549788(v=vs.85).aspx
        private const Int32 MAX_SUBTITLE_LEN = 256;         // https://msdn.microsoft.com/en-us/library/windows/desktop/ff549788(v=vs.85).aspx
        private const Int32 MAX_TITLE_LEN = 60;             // https://msdn.microsoft.com/en-us/library/windows/desktop/ff549788(v=vs.85).aspx

        /// <summary>
        /// Verify inf file.
        /// </summary>
        /// <param name="fileName">The file with the INF file to verify.</param>
        /// <param name="altPlatformInfo">
        /// SpecIfy a alternate platform <see cref="SP_ALTPLATFORM_INFO"/>that Specifies the operating system on which you Want to Verify the INF. Specify <c ref="IntPtr.Zero"/> to select the native platform.
        /// </param>
        /// <param name="infSignerInfo">
        /// Struct <see cref="SP_INF_SIGNER_INFO"/>  that receives information about the digital signature of the INF. This information is not valid if the INF has no digital signature. 
        /// </param>
        /// <returns>
        /// Returns a nonzero value if the INF is digitally signed and the signer is trusted. 
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean SetupVerifyInfFile(
            String fileName,
            IntPtr altPlatformInfo,
            ref SP_INF_SIGNER_INFO infSignerInfo);

        /// <summary>
        /// Retrieve line from the Setup service.
        /// </summary>
        /// <param name="infHandle">
        /// Handle of the opened INF file to search.
        /// </param>
        /// <param name="section">
        /// Name of the section to search in.
        /// </param>
        /// <param name="key">
        /// Optional key to search for within the section.
        /// </param>
        /// <param name="context">
        /// Receives the context of the found line.
        /// </param>
        /// <returns>
        /// Returns TRUE if the first line of the specified section and key is found; otherwise, returns FALSE. 
        /// GetLastError can provide additional information. If the specified Key is NULL, the function returns a zero for success, but GetLastError returns ERROR_LINE_NOT_FOUND. In this case, the Context parameter, if valid, is still filled in.
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetupFindFirstLine(
            IntPtr infHandle,
            [MarshalAs(UnmanagedType.LPWStr)] String section,
            [MarshalAs(UnmanagedType.LPWStr)] String key,
            ref INFCONTEXT context);

        /// <summary>
        /// Retrieve line next to .
        /// </summary>
        /// <param name="contextIn">
        /// A pointer to an INFCONTEXT structure that specifies the context of the line to search from. On input, the Line member of the Context parameter must be greater than zero.
        /// To search from the first matching entry, callers can specify a context from the SetupFindFirstLine function and then call this function. Or callers can set the Line member of the Context parameter to a line number (starting from 0), and then call this function.
        /// </param>
        /// <param name="contextOut">
        /// A pointer to an caller-allocated INFCONTEXT structure that receives information for the next matching entry. 
        /// Context can be the same as ContextIn if only one context structure is available. 
        /// </param>
        /// <returns>
        /// Returns TRUE if the value is found; otherwise, it returns FALSE.
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetupFindNextLine(
            ref INFCONTEXT contextIn,
            out INFCONTEXT contextOut);

        /// <summary>
        /// Open the .inf file and return a pointer to it.
        /// </summary>
        /// <param name="fileName">
        /// Pointer to a null-terminated Buffer Containing full path of the .inf file Name to load.
        /// </param>
        /// <param name="infClass">
        /// Optional class of the .inf files to open; null opens the file whatever its class.
        /// </param>
        /// <param name="infStyle">
        /// A Value Specifying the .inf file style:
        /// INF_STYLE_NONE - 0
        /// INF_STYLE_OLDNT - 1
        /// INF_STYLE_WIN4 - 2
        /// </param>
        /// <param name="errorLine">
        /// Pointer to a variable that receives the line number on which an error occurred. This parameter can be NULL.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is a handle To the opened .inf file.
        /// If the function fails, the return value is INVALID_HANDLE_VALUE
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupOpenInfFile(
            [MarshalAs(UnmanagedType.LPWStr)] String fileName,
            [MarshalAs(UnmanagedType.LPWStr)] String infClass,
            Int32 infStyle,
            out UInt32 errorLine);

        /// <summary>
        /// Close inf file.
        /// </summary>
        /// <param name="infHandle">
        /// Inf file handle <see cref="IntPtr"/> to close.
        /// </param>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern void SetupCloseInfFile(
            IntPtr infHandle);

        /// <summary>
        /// Retrieves a Single field from an INF line.
        /// </summary>
        /// <param name="context">
        /// Pointer <see cref="INFCONTEXT"/> to a Structure previously retrieved with SetupFindFirstLine.
        /// </param>
        /// <param name="fieldIndex">
        /// Number of the field To retrieve. 
        /// If this parameter is zero, the key field is returned. 
        /// </param>
        /// <param name="returnBuffer">
        /// Buffer of string that receives the requested field. 
        /// If this parameter is NULL, the required size is still returned in the buffer to which RequiredSize points. 
        /// </param>
        /// <param name="returnBufferSize">
        /// Size, in characters, of the ReturnBuffer. 
        /// If ReturnBuffer is NULL, this parameter must be zero. 
        /// </param>
        /// <param name="requiredSize">
        /// Pointer to a variable that receives the required size, in characters, of the buffer for the requested string (including the terminating NULL character).
        /// If RequiredSize specifies a value larger than ReturnBufferSize, ReturnBuffer will contain a truncated string as a result of the error. 
        /// </param>
        /// <returns>
        /// Returns TRUE if the field was retrieved; otherwise, the function returns FALSE.
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetupGetStringField(
            INFCONTEXT context,
            Int32 fieldIndex,
            [MarshalAs(UnmanagedType.LPWStr)] String returnBuffer,
            Int32 returnBufferSize,
            out Int32 requiredSize);

        /// <summary>
        /// Returns the number of fields on an INF line. 
        /// </summary>
        /// <param name="context">
        /// Pointer <see cref="INFCONTEXT"/> to the line to examine. 
        /// </param>
        /// <returns>
        /// Returns the number of fields on the line. If the line contains only the line style, the function returns zero. If an error occurs, the return value is zero.Call GetLastError for more information.
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Int32 SetupGetFieldCount(
            INFCONTEXT context);

        /// <summary>
        /// Quickly return the number of lines in a given INF section. 
        /// </summary>
        /// <param name="infHandle">
        /// Value of Handle For the loaded .inf File.
        /// </param>
        /// <param name="section">
        /// A Pointer to a null-terminated buffer Containing the name of the .inf file section (Case insensitive) You Wish To query.
        /// </param>
        /// <returns>
        /// Returns the number of lines in the Section. 
        /// If the section does Not exist, -1 is returned. 
        /// </returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Int32 SetupGetLineCount(
            IntPtr infHandle,
            [MarshalAs(UnmanagedType.LPWStr)] String section);

        /// <summary>
        /// Called twice by GetInfDriverStoreLocation. The first call passes a null buffer and zero
        /// size only to learn the required length in characters; the second passes a buffer of that
        /// capacity. The callers here pass null for both the alternate platform and the locale.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetupGetInfDriverStoreLocation(
            String fileName,
            IntPtr alternatePlatformInfo,
            String localeName,
            [MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder returnBuffer,
            Int32 returnBufferSize,
            out Int32 requiredSize);

        /// <summary>
        /// GetInfPublishedName uses this in the same size-then-fill pattern; the wide entry point
        /// is named explicitly and CharSet.Unicode keeps the strings marshaled as UTF-16.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean SetupGetInfPublishedNameW(
            String driverStoreLocation,
            [MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder returnBuffer,
            Int32 returnBufferSize,
            out Int32 requiredSize);

        // WINSETUP_API BOOL WINAPI SetupGetNonInteractiveMode();
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupGetNonInteractiveMode();

        // WINSETUP_API BOOL WINAPI SetupSetNonInteractiveMode(BOOL NonInteractiveFlag);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Boolean SetupSetNonInteractiveMode(Boolean nonInteractiveFlag);

        /// <summary>
        /// Open setup information (<c ref="*.inf"/>)  file and return <c ref="IntPtr"/> to it.
        /// </summary>
        /// <param name="infFilePath">
        /// Full path of the setup information (<c ref="*.inf"/>) file to open.
        /// </param>
        /// <returns>
        /// Returns <c ref="IntPtr"/> of opened setup information file.
        /// If any error occurs it returns <c ref="IntPtr"/> pointing to zero address (almost never happened).
        /// </returns>
        public static IntPtr OpenInfFile(String infFilePath)
        {
            // Starts at zero so that, if the existence check throws before the open, the catch
            // block passes a zero handle to CloseInfFile.
            IntPtr result = IntPtr.Zero;

            // A null path becomes empty so File.Exists returns false and the normal not-found path
            // logs it, instead of null reaching the native call.
            if (infFilePath == null)
            {
                infFilePath = String.Empty;
            }

            try
            {
                if (!File.Exists(infFilePath))
                {
                    throw new FileNotFoundException($"The file does not exist. Path = \"{infFilePath}\".");
                }

                // A null class opens the INF whatever its class; the error line number is
                // discarded, so only the Win32 code reaches the log.
                result = SetupOpenInfFile(infFilePath, null, InfStyleOldNt | InfStyleWin4, out _);

                // IntPtr is widened to Int64 before comparing with -1; an all-ones handle reads as
                // -1 at either pointer width, so the check holds in 32-bit and 64-bit processes.
                if (unchecked((Int64)result) == InvalidHandleValue)
                {
                    // Thrown only to reach the catch below, which logs it; callers of OpenInfFile
                    // never see this exception.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Returned only when the handle is valid; the caller then owns it and must release
                // it with CloseInfFile once all contexts from it are done.
                return result;
            }
            catch (Exception ex)
            {
                // ReSharper disable once LocalizableElement
                Logger.Exception(ex);

                // It is safe to call that method with such stuff.
                // Next method will check pointer for validity.
                // If pointer is null or empty then system just ignores it.
                CloseInfFile(result);
            }

            // Every failure ends here with IntPtr.Zero, so callers must test for zero, not for the
            // invalid-handle value.
            return default;
        }

        /// <summary>
        /// Closes setup information file whose handle is passed as a parameter. 
        /// </summary>
        /// <param name="infHandle">
        /// Handle of he setup infromation file to close.
        /// </param>
        public static void CloseInfFile(IntPtr infHandle)
        {
            // Only Win32Exception is caught; any other exception from the native call, such as a
            // missing entry point, reaches the caller.
            try
            {
                // SetupCloseInfFile returns nothing, so a failed close cannot be detected or
                // reported here.
                SetupCloseInfFile(infHandle);
            }
            catch (Win32Exception ex)
            {
                // ReSharper disable once LocalizableElement
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Checks digital signature of the setup information (<c ref="*.inf"/>) file to verify it.
        /// </summary>
        /// <param name="infFilePath">
        /// Full path of the setup information (<c ref="*.inf"/>) file to inspect.
        /// </param>
        /// <returns>
        /// Returns TRUE if the INF is digitally signed and the signer is trusted. Otherwise returns FALSE.
        /// </returns>
        public static Boolean VerifyInfFile(String infFilePath)
        {
            // Null becomes empty so the existence check below reports it as a
            // FileNotFoundException.
            if (infFilePath == null)
            {
                infFilePath = String.Empty;
            }

            // Only OutOfMemoryException is caught. The FileNotFoundException and Win32Exception
            // thrown below reach the caller, so false comes back only after an out-of-memory
            // failure, and an unsigned or untrusted INF surfaces as an exception.
            try
            {
                if (!File.Exists(infFilePath))
                {
                    throw new FileNotFoundException("The file does not exist.", infFilePath);
                }

                // The native call requires CbSize to hold the marshaled size of the structure,
                // which includes three inline strings of MAX_PATH characters each.
                SP_INF_SIGNER_INFO info = new SP_INF_SIGNER_INFO {CbSize = Marshal.SizeOf(typeof(SP_INF_SIGNER_INFO))};

                // The signer details written into info are not returned; only whether the check
                // passed is used.
                if (!SetupVerifyInfFile(infFilePath, IntPtr.Zero, ref info))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return true;
            }
            catch (OutOfMemoryException ex)
            {
                // ReSharper disable once LocalizableElement
                Logger.Exception(ex, Resources.Languages.Lang.UIHandledException_SystemOutOfMemoryMsg);
            }

            return false;
        }

        /// <summary>
        /// Returns the context of the first line of the given section and QuickSearchKey if the specified line is in the section.
        /// </summary>
        /// <param name="infHandle">
        /// The value of the handle for the opened INF file.
        /// </param>
        /// <param name="sectionName">
        /// The Section NAme for Which data will be retrieved.
        /// </param>
        /// <returns>
        /// Returns an INFCONTEXT structure that is filled in as specified above. If the given section or key is not found, an INFCONTEXT structure with zero members is returned.
        /// </returns>
        public static INFCONTEXT FindFirstLine(IntPtr infHandle, String sectionName)
        {
            // Starts zeroed; after the call, a context still equal to default is how a missing
            // section is recognised.
            INFCONTEXT context = default;

            // An empty name is rejected the same way as null, both with ArgumentNullException.
            if (String.IsNullOrEmpty(sectionName))
            {
                throw new ArgumentNullException(nameof(sectionName));
            }

            // A null key asks for the first line of the section rather than for a line with a
            // given key.
            if (!SetupFindFirstLine(infHandle, sectionName, null, ref context))
            {
                // A false return alone is not a failure. If the native call filled in any context
                // member, that context is returned; only an untouched all-zero context raises a
                // Win32Exception with the last error.
                if (context.Equals(default(INFCONTEXT)))
                {
                    // In some cases, the API function returns FALSE, but the LastError indicates ERROR_SUCCESS.  When this happens, the input is valid, but no valid value was found in the INF file.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            return context;
        }

        /// <summary>
        /// On Error returns False otherwise True if the value is found
        /// <remarks>To implement retrieve next value from the selected section</remarks>
        /// </summary>
        /// <param name="context">
        /// Pointer to <c ref="INFCONTEXT"/> structure that defines Context of instructions to retrieve
        /// </param>
        /// <param name="linesInSection">
        /// Ammount of the instructions in the selected section, <see cref="GetLineCount"/> method.
        /// </param>
        /// <returns>
        /// Returns true if next value exist otherwise false.
        /// </returns>
        /// <exception cref="Win32Exception">
        /// Throws a <see cref="Win32Exception"/> if any system error occured.
        /// </exception>
        public static Boolean FindNextLine(ref INFCONTEXT context, Int32 linesInSection)
        {
            checked
            {
                if (linesInSection > context.Line + 1)
                {
                    // The same variable is passed as input and output, so on success context moves
                    // to the next line in place; a native failure here throws rather than
                    // returning false.
                    if (!SetupFindNextLine(ref context, out context))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    return true;
                }

                // There are no any stuff in next line, just exit with false.
                return false;
            }
        }

        /// <summary>
        /// Quickly return the number of lines in a given INF section.
        /// </summary>
        /// <param name="infHandle">
        /// Value of Handle For the loaded .inf File.
        /// </param>
        /// <param name="sectionName">
        /// The name of section to get count of lines inside.
        /// </param>
        /// <returns>
        /// Returns the number of lines in the Section. 
        /// If the section does Not exist, -1 is returned. 
        /// </returns>
        public static Int32 GetLineCount(IntPtr infHandle, String sectionName)
        {
            // Rejects null and empty names; any other name goes straight to the native count,
            // which is returned unchanged, including -1 for a section that does not exist.
            if (String.IsNullOrEmpty(sectionName))
            {
                throw new ArgumentNullException(nameof(sectionName));
            }

            return SetupGetLineCount(infHandle, sectionName);
        }

        /// <summary>
        /// Retrieves all fields on an INF line.
        /// </summary>
        /// <param name="context">
        /// Setup <c ref="INFCONTEXT"/> of the given line.
        /// </param>
        /// <param name="isKeyField">
        /// Indicates if the first directive have key field (<c ref="true"/>) or not (<c ref="false"/>).
        /// </param>
        /// <returns>
        /// The value of the directive as <see cref="Installer.Core.Models.InfFileApiModels.Directives.DirectiveBase"/>.
        /// </returns>
        public static DirectiveBase GetSectionLine(ref INFCONTEXT context, Boolean isKeyField = true)
        {
            // An all-zero context, as left for a section that was not found, yields null instead
            // of a directive.
            if (context.Equals(default(INFCONTEXT)))
            {
                return null;
            }

            // Field 0 is the key part of the line; when isKeyField is false the key is empty and
            // only fields 1 and up are read, as values.
            String key = isKeyField ? GetStringField(context, 0) ?? String.Empty : String.Empty;
            // GetLineValues re-checks the context and returns null only for a default one; the
            // fallback keeps the directive's value list non-null.
            ICollection<String> values = GetLineValues(context) ?? new List<String>();

            // The first DirectiveBase argument is always empty here; only the key and values come
            // from the INF line.
            return new DirectiveBase(String.Empty, key, values);
        }

        /// <summary>
        /// Retrieves the location of the specified INF file in the driver store.
        /// </summary>
        /// <param name="infFileName">
        /// The INF file name.
        /// </param>
        /// <returns>
        /// Returns the location of the specified INF file in the driver store.
        /// </returns>
        public static String GetInfDriverStoreLocation(String infFileName)
        {
            // Two calls are made: the first, with no buffer, only learns the required size in
            // characters, and the second fills a buffer of that size.
            try
            {                
                // Find out the correct length first.
                if (!SetupGetInfDriverStoreLocation(
                    infFileName,
                    IntPtr.Zero,
                    null,
                    null,
                    0,
                    out Int32 buffSize))
                {
                    // Read straight after the call, before any other API call can replace the
                    // thread's last error.
                    Int32 error = Marshal.GetLastWin32Error();

                    // An INF that the driver store does not hold returns an empty string without
                    // any logging.
                    if (error == ElementNotFound)
                    {
                        return String.Empty;
                    }

                    // The size-only call is expected to fail with the too-small error; that case
                    // falls through to the second call, and any other error is thrown into the
                    // catch below.
                    if (error != DataAreaIsTooSmall)
                    {
                        throw new Win32Exception(error);
                    }
                }

                // Capacity comes from the size the first call reported; the same size is passed as
                // the buffer length to the second call.
                StringBuilder buffer = new StringBuilder(buffSize);

                // Get directory of the system where inf will be installed.!
                if (!SetupGetInfDriverStoreLocation(
                    infFileName,
                    IntPtr.Zero,
                    null,
                    buffer,
                    buffSize,
                    out buffSize))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // The marshaler sets the builder's length to the written text, so the result holds
                // the path without the terminator.
                return buffer.ToString();
            }
            catch (Win32Exception win32Exception)
            {
                // Only a Win32Exception whose message contains the file-not-found text is logged;
                // every other Win32Exception is swallowed silently, and the method returns an
                // empty string.
                if (win32Exception.Message.Contains("The system cannot find the file specified.", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Error($"Cannot find location in DriverStore for INF: \"{infFileName ?? "NULL"}\"");
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged with the file name, and the result is still empty,
                // so callers get the same value for a failure as for an INF the store does not
                // hold.
                Logger.Exception(ex, $"File name = \"{infFileName ?? "NULL"}\".");
            }

            return String.Empty;
        }

        /// <summary>
        /// Converts the name of a .inf file to the filename that MS Windows records in the driver store.
        /// </summary>
        /// <param name="infFileName">
        /// The .inf to convert.
        /// </param>
        /// <returns>
        /// Returns a published name.
        /// </returns>
        public static String GetInfPublishedName(String infFileName)
        {
            try
            {
                // Only buffSize from this size-only call is used; success is decided by the second
                // call.
                SetupGetInfPublishedNameW(infFileName, null, 0, out Int32 buffSize); // return value is not interesting for heare because, buffer is 0. Just do not waste your time to be bother.

                // Buffer capacity is the size, in characters, reported by the first call.
                StringBuilder buffer = new StringBuilder(buffSize);

                if (!SetupGetInfPublishedNameW(infFileName, buffer, buffSize, out buffSize))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // As with the store location, the builder's content is the published name without
                // its terminator.
                return buffer.ToString();
            }
            catch (Win32Exception win32Exception)
            {
                // As with the store location, only the file-not-found message is logged; other
                // Win32 errors are silent and return an empty string.
                if (win32Exception.Message.Contains("The system cannot find the file specified.", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Error($"Cannot find published name for INF: \"{infFileName ?? "NULL"}\"");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"File name = \"{infFileName ?? "NULL"}\".");
            }

            return String.Empty;
        }

        /// <summary>
        /// Gets the non-interactive process flag.
        /// </summary>
        /// <returns>
        /// Returns TRUE if the process is non-interactive; Otherwise returns FALSE.
        /// </returns>
        public static Boolean GetNonInteractiveModeFlag()
        {
            // Any exception from the native call, such as a missing export, is logged and reported
            // as false, so false means either interactive or undetermined.
            try
            {
                // The native flag is read for the whole process, not per call.
                return SetupGetNonInteractiveMode();
            }
            catch (Exception ex)
            {
                // ReSharper disable once LocalizableElement
                Logger.Exception(ex, "Something went wrong during determining non-interactive mode flag");
            }

            return false;
        }

        /// <summary>
        /// Sets the non-interactive process flag.
        /// </summary>
        /// <param name="nonInteractiveFlag">
        /// Non-interactive flag.
        /// </param>        
        /// <returns>
        /// Returns TRUE if the call is successful; Otherwise returns FALSE.
        /// </returns>
        public static Boolean SetNonInteractiveModeFlag(Boolean nonInteractiveFlag)
        {
            try
            {
                // The native result is passed through; an exception is logged and reported as
                // false, the same as a failed call.
                return SetupSetNonInteractiveMode(nonInteractiveFlag);
            }
            catch (Exception ex)
            {
                // ReSharper disable once LocalizableElement
                Logger.Exception(ex, "Something went wrong during setting non-interactive mode flag");
            }

            return false;
        }

        /// <summary>
        /// Retrieves a valiu of the requested field from the setup informaton file.
        /// </summary>
        /// <param name="context">
        /// Setup context of the given line.
        /// </param>
        /// <param name="index">
        /// Field index.
        /// </param>
        /// <returns>
        /// Returns retrieves a valiu of the requested field from the setup informaton file.
        /// </returns>
        private static String GetStringField(INFCONTEXT context, Int32 index)
        {
            // Queried on every call, so GetLineValues re-reads the count once per field. A zero
            // count, already logged by GetFieldsCount, still lets index 0, the key, be read.
            Int32 fieldsCount = GetFieldsCount(context);
            String value = String.Empty;

            checked
                {
                    // Allows indexes 0 through fieldsCount: with 2 fields, indexes 0, 1 and 2 are
                    // read, and index 3 returns an empty string without a native call.
                    if (fieldsCount + 1 > index)
                    {
                        try
                        {
                            // The first call has no buffer and only learns requiredSize, which
                            // counts the terminating null character.
                            if (!SetupGetStringField(context, index, null, 0, out Int32 requiredSize))
                            {
                                throw new Win32Exception(Marshal.GetLastWin32Error());
                            }

                            // Builds a string of requiredSize spaces for the native call to write
                            // into; for a field "abc", requiredSize is 4 and the buffer is four
                            // characters long.
                            value = value.PadLeft(requiredSize, EmptyChar);

                            if (!SetupGetStringField(context, index, value, value.Length, out requiredSize))
                            {
                                throw new Win32Exception(Marshal.GetLastWin32Error());
                            }

                            // Drops the terminator: for "abc", requiredSize 4 gives Substring(0,
                            // 3). A requiredSize of 0 makes the length -1, and the resulting
                            // ArgumentOutOfRangeException is caught below.
                            value = value.Substring(0, requiredSize - 1);
                        }
                        catch (Exception ex) when(ex is Win32Exception || ex is ArgumentOutOfRangeException)
                        {
                            // Logged and not rethrown; the method returns whatever value held when
                            // the error occurred.
                            Logger.Exception(ex);
                        }
                    }
                }

            return value;
        }

        /// <summary>
        /// Retrieves a values of the requested directive line from the setup informaton file.
        /// </summary>
        /// <param name="context">
        /// Setup context of the given line.
        /// </param>
        /// <returns>
        /// Returns a values of the requested directive line from the setup informaton file.
        /// </returns>
        private static ICollection<String> GetLineValues(INFCONTEXT context)
        {
            // Return default string collection if context in not exist
            if (context.Equals(default(INFCONTEXT)))
            {
                // GetSectionLine replaces this null with an empty list.
                return null;
            }

            // Values are fields 1 through fieldsCount; a count of 0 gives an empty list because
            // Range(1, 0) is empty.
            Int32 fieldsCount = GetFieldsCount(context);

            // Each field is read by GetStringField, which logs and still returns text on Win32
            // errors, so one bad field does not stop the rest; the list keeps field order.
            return Enumerable
                .Range(1, fieldsCount)
                .Select(i => GetStringField(context, i))
                .ToList();
        }

        private static Int32 GetFieldsCount(INFCONTEXT context)
        {
            try
            {
                Int32 fieldsCount = SetupGetFieldCount(context);

                // Zero is treated as failure: it is wrapped with the last Win32 error and logged,
                // and 0 is returned, so callers then see no value fields.
                if (fieldsCount == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return fieldsCount;
            }
            catch (Win32Exception ex)
            {
                Logger.Exception(ex);
            }

            // Reached only after the logged zero-count case, so every failure looks the same to
            // callers as a line with no fields.
            return 0;
        }

        /// <summary>
        /// Windows Setup API file context representation.
        /// </summary>
        public struct INFCONTEXT
        {
            /// <summary>
            /// Field order and types must match the native context structure, because values of
            /// this type go directly to the setupapi calls; reordering or resizing them breaks the
            /// marshaling.
            /// </summary>
            public IntPtr Inf;
            public IntPtr CurrentInf;
            public UInt32 Section;
            /// <summary>
            /// Zero-based line index within the section, compared with the section's line count in
            /// FindNextLine to decide whether another line exists.
            /// </summary>
            public UInt32 Line;
        }

        /// <summary>
        /// Contains signer information for an INF file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SP_INF_SIGNER_INFO
        {
            /// <summary>
            /// Size of the structure, in bytes. The caller must set this member to sizeof (SP_INF_SIGNER_INFO).
            /// </summary>
            public Int32 CbSize;

            /// <summary>
            /// Name of the catalog file, used by the INF, that contains the signature. If the INF had no associated catalog file, this member is a NULL string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public String CatalogFile;

            /// <summary>
            /// Name of the signer certificate.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public String DigitalSigner;

            /// <summary>
            /// Version of the signer certificate.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public String DigitalSignerVersion;

            /// <summary>
            /// Reserved for future.
            /// </summary>
            public Int32 SignerScore;
        }

        /// <summary>
        /// Error codes associated with Windows Setup API functions.
        /// </summary>
        public enum SetupApiError
        {
            /// <summary>
            /// Each value is an unsigned hexadecimal code cast unchecked to Int32 so it fits the
            /// enum's default Int32 type; the members run consecutively in steps of one from here.
            /// </summary>
            NoAssociatedClass = unchecked((Int32)0xE0000200),
            ClassMismatch = unchecked((Int32)0xE0000201),
            DuplicateFound = unchecked((Int32)0xE0000202),
            NoDriverSelected = unchecked((Int32)0xE0000203),
            KeyDoesNotExist = unchecked((Int32)0xE0000204),
            InvalidDevinstName = unchecked((Int32)0xE0000205),
            InvalidClass = unchecked((Int32)0xE0000206),
            DevinstAlreadyExists = unchecked((Int32)0xE0000207),
            DevinfoNotRegistered = unchecked((Int32)0xE0000208),
            InvalidRegProperty = unchecked((Int32)0xE0000209),
            NoInf = unchecked((Int32)0xE000020A),
            NoSuchHDevinst = unchecked((Int32)0xE000020B),
            CantLoadClassIcon = unchecked((Int32)0xE000020C),
            InvalidClassInstaller = unchecked((Int32)0xE000020D),
            DiDoDefault = unchecked((Int32)0xE000020E),
            DiNoFileCopy = unchecked((Int32)0xE000020F),
            InvalidHwProfile = unchecked((Int32)0xE0000210),
            NoDeviceSelected = unchecked((Int32)0xE0000211),
            DevinfolistLocked = unchecked((Int32)0xE0000212),
            DevinfodataLocked = unchecked((Int32)0xE0000213),
            DiBadPath = unchecked((Int32)0xE0000214),
            NoClassInstallParams = unchecked((Int32)0xE0000215),
            FileQueueLocked = unchecked((Int32)0xE0000216),
            BadServiceInstallSect = unchecked((Int32)0xE0000217),
            NoClassDriverList = unchecked((Int32)0xE0000218),
            NoAssociatedService = unchecked((Int32)0xE0000219),
            NoDefaultDeviceInterface = unchecked((Int32)0xE000021A),
            DeviceInterfaceActive = unchecked((Int32)0xE000021B),
            DeviceInterfaceRemoved = unchecked((Int32)0xE000021C),
            BadInterfaceInstallSect = unchecked((Int32)0xE000021D),
            NoSuchInterfaceClass = unchecked((Int32)0xE000021E),
            InvalidReferenceString = unchecked((Int32)0xE000021F),
            InvalidMachineName = unchecked((Int32)0xE0000220),
            RemoteCommFailure = unchecked((Int32)0xE0000221),
            MachineUnavailable = unchecked((Int32)0xE0000222),
            NoConfigMgrServices = unchecked((Int32)0xE0000223),
            InvalidPropPageProvider = unchecked((Int32)0xE0000224),
            NoSuchDeviceInterface = unchecked((Int32)0xE0000225),
            DiPostProcessingRequired = unchecked((Int32)0xE0000226),
            InvalidCOInstaller = unchecked((Int32)0xE0000227),
            NoCompatDrivers = unchecked((Int32)0xE0000228),
            NoDeviceIcon = unchecked((Int32)0xE0000229),
            InvalidInfLogConfig = unchecked((Int32)0xE000022A),
            DiDontInstall = unchecked((Int32)0xE000022B),
            InvalidFilterDriver = unchecked((Int32)0xE000022C),
            NonWindowsNTDriver = unchecked((Int32)0xE000022D),
            NonWindowsDriver = unchecked((Int32)0xE000022E),
            NoCatalogForOemInf = unchecked((Int32)0xE000022F),
            DevInstallQueueNonNative = unchecked((Int32)0xE0000230),
            NotDisableable = unchecked((Int32)0xE0000231),
            CantRemoveDevinst = unchecked((Int32)0xE0000232),
            InvalidTarget = unchecked((Int32)0xE0000233),
            DriverNonNative = unchecked((Int32)0xE0000234),
            InWow64 = unchecked((Int32)0xE0000235),
            SetSystemRestorePoint = unchecked((Int32)0xE0000236),
            IncorrectlyCopiedInf = unchecked((Int32)0xE0000237),
            SceDisabled = unchecked((Int32)0xE0000238),
            UnknownException = unchecked((Int32)0xE0000239),
            PnpRegistryError = unchecked((Int32)0xE000023A),
            RemoteRequestUnsupported = unchecked((Int32)0xE000023B),
            NotAnInstalledOemInf = unchecked((Int32)0xE000023C),
            InfInUseByDevices = unchecked((Int32)0xE000023D),
            DiFunctionObsolete = unchecked((Int32)0xE000023E),
            NoAuthenticodeCatalog = unchecked((Int32)0xE000023F),
            AuthenticodeDisallowed = unchecked((Int32)0xE0000240),
            AuthenticodeTrustedPublisher = unchecked((Int32)0xE0000241),
            AuthenticodeTrustNotEstablished = unchecked((Int32)0xE0000242),
            AuthenticodePublisherNotTrusted = unchecked((Int32)0xE0000243),
            SignatureOSAttributeMismatch = unchecked((Int32)0xE0000244),
            OnlyValidateViaAuthenticode = unchecked((Int32)0xE0000245),
        }
    }
}
