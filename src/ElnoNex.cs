using System;
using HidSharp;


namespace TALDAREN.Com
{
    public class ElnoNex
    {
        // Where devices are looked up; a caller may point it at another list.
        public static DeviceList Devices = DeviceList.Local;

        private HidStream stream;

        public ElnoNex(int vid, int pid)
            : this(vid, pid, null)
        {
        }

        // Opens the first device with this vid, pid and, if given, product name. Where there is
        // none, stream stays null and every report call returns false.
        public ElnoNex(int vid, int pid, string product_string)
        {
            foreach (HidDevice device in Devices.GetHidDevices(vid, pid))
            {
                if ((product_string == null || device.GetProductName() == product_string)
                    && device.TryOpen(out stream))
                {
                    break;
                }
            }
        }

        protected bool writeSingleReportToDevice(byte[] outputBuffer)
        {
            return writeMultipleReportsToDevice(outputBuffer, 1);
        }

        protected bool readSingleReportFromDevice(ref byte[] inputBuffer)
        {
            return readMultipleReportsFromDevice(ref inputBuffer, 1);
        }

        // Report k is bytes 64k..64k+63 of the buffer; on the wire report id 0 goes first.
        protected bool writeMultipleReportsToDevice(byte[] outputBuffer, int numberOfReports)
        {
            byte[] report = new byte[65];
            try
            {
                for (int k = 0; k < numberOfReports; k++)
                {
                    Array.Copy(outputBuffer, k * 64, report, 1, 64);
                    stream.Write(report);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        protected bool readMultipleReportsFromDevice(ref byte[] inputBuffer, int numberOfReports)
        {
            byte[] report = new byte[65];
            try
            {
                for (int k = 0; k < numberOfReports; k++)
                {
                    stream.Read(report);
                    Array.Copy(report, 1, inputBuffer, k * 64, 64);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
