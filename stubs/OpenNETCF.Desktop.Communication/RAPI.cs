// Stand-in for OpenNETCF.Desktop.Communication (RAPI over ActiveSync), which is not served and
// needs a docked Windows CE terminal. The terminal's file system is a folder on this machine:
// the environment variable RAPI_DEVICE_DIR names it, else "device" in the working folder. A
// device path such as "\Flash Disk\X\terminal.sdf" is that folder's "Flash Disk/X/terminal.sdf".
// When the folder is missing, no terminal is docked. Only what the two programs call is here.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    public struct SYSTEM_INFO
    {
    }

    public class RAPI
    {
        private static string DeviceDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("RAPI_DEVICE_DIR");
                return System.IO.Path.GetFullPath(string.IsNullOrEmpty(dir) ? "device" : dir);
            }
        }

        private static string Local(string DevicePath)
        {
            return System.IO.Path.Combine(DeviceDir, DevicePath.Replace('\\', '/').Trim('/'));
        }

        private static void CheckDevice()
        {
            if (!Directory.Exists(DeviceDir))
                throw new IOException("Brak połączenia z urządzeniem (" + DeviceDir + ")");
        }

        public void Connect()
        {
            CheckDevice();
        }

        public void Disconnect()
        {
        }

        public void GetDeviceSystemInfo(out SYSTEM_INFO info)
        {
            CheckDevice();
            info = new SYSTEM_INFO();
        }

        public void CopyFileToDevice(string LocalFile, string DeviceFile, bool Overwrite)
        {
            CheckDevice();
            File.Copy(LocalFile, Local(DeviceFile), Overwrite);
        }

        public void CopyFileFromDevice(string LocalFile, string DeviceFile, bool Overwrite)
        {
            CheckDevice();
            File.Copy(Local(DeviceFile), LocalFile, Overwrite);
        }

        public bool DeviceFileExists(string DeviceFile)
        {
            CheckDevice();
            return File.Exists(Local(DeviceFile));
        }

        public void DeleteDeviceFile(string DeviceFile)
        {
            CheckDevice();
            if (!File.Exists(Local(DeviceFile))) throw new FileNotFoundException("Brak pliku na urządzeniu", DeviceFile);
            File.Delete(Local(DeviceFile));
        }

        public void MoveDeviceFile(string ExistingFile, string NewFile)
        {
            CheckDevice();
            File.Move(Local(ExistingFile), Local(NewFile));
        }

        public void CreateDeviceDirectory(string DevicePath)
        {
            CheckDevice();
            string dir = Local(DevicePath);
            if (Directory.Exists(dir) || !Directory.Exists(System.IO.Path.GetDirectoryName(dir)))
                throw new IOException("Nie można utworzyć katalogu: " + DevicePath);
            Directory.CreateDirectory(dir);
        }

        // The terminal's programs can't run here: the call checks that the program is on the
        // device and reports on standard output what it would start.
        public void CreateProcess(string AppName)
        {
            if (!DeviceFileExists(AppName)) throw new FileNotFoundException("Brak programu na urządzeniu", AppName);
            Console.WriteLine("RAPI.CreateProcess: " + AppName);
        }
    }
}
