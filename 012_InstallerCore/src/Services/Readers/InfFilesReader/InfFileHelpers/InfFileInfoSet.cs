/*
 * Owns a SetupAPI INF handle opened from a file path, and closes it on Dispose or in the
 * finalizer. The InfHandle getter reopens the file whenever the object is disposed or holds a zero
 * handle. A disposed instance therefore becomes usable again and is re-registered for
 * finalization. IsInfValid reads through that getter, so checking validity can itself open the
 * file.
 */
using Installer.Core.WindowsApi.SetupApi;
using System;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers
{
    public class InfFileInfoSet : IDisposable
    {
        /// <summary>
        /// Zero means no open handle.
        /// </summary>
        private IntPtr _infHandle;

        public InfFileInfoSet(string infFilePath)
        {
            InfFilePath = infFilePath;

            InfHandle = SetupApi.OpenInfFile(InfFilePath);
        }

        public string InfFilePath { get; }

        public IntPtr InfHandle
        {
            get
            {
                // A failed open leaves zero, so every later access tries to open the file again.
                if (Disposed || _infHandle == IntPtr.Zero)
                {
                    _infHandle = SetupApi.OpenInfFile(InfFilePath);

                    // Dispose took the object off the finalizer's list; the new handle needs it again.
                    if (Disposed)
                        GC.ReRegisterForFinalize(this);
                    // Clearing the flag lets a later Dispose close the reopened handle.
                    Disposed = false;
                }

                return _infHandle;
            }

            set
            {
                _infHandle = value;
            }
        }

        public bool IsInfValid => InfHandle != IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// The flag is set before Release, so repeated Dispose calls close the handle only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                Disposed = true;
                Release();
            }
        }
        private void Release()
        {
            // The field is not reset to zero after closing; the getter still reopens, because
            // Disposed is true.
            if (_infHandle != IntPtr.Zero)
            {
                SetupApi.CloseInfFile(_infHandle);
            }
        }

        ~InfFileInfoSet()
        {
            Dispose(false);
        }
    }
}
