using Installer.Core.WindowsApi.SetupApi;
using System;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers
{
    public class InfFileInfoSet : IDisposable
    {
        private IntPtr _infHandle;
        private bool _disposedValue;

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
                if (_disposedValue || _infHandle == IntPtr.Zero)
                {
                    _infHandle = SetupApi.OpenInfFile(InfFilePath);

                    _disposedValue = false;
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

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !Disposed)
            {
                Disposed = true;
                Release();
            }
        }
        private void Release()
        {
            if (InfHandle != IntPtr.Zero)
            {
                SetupApi.CloseInfFile(InfHandle);
            }
        }

        ~InfFileInfoSet()
        {
            Dispose(false);
        }
    }
}
