/*
 * Runs usbWriter against an in-memory loopback board rather than real hardware. It writes two
 * frames and reads each one back, then runs test3 to test5 and calls collectDebug twice. Last, it
 * opens a writer for a product name that no listed board has.
 */
using System;
using TALDAREN.Com.Stubs;


namespace TALDAREN.Com.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Devices is static and the ElnoNex constructor searches it, so it must be replaced
            // before any usbWriter is built.
            ElnoNex.Devices = new LoopbackBoardList(new LoopbackBoard(0x1234, 0x5678, "Board"));
            usbWriter writer = new usbWriter(0x1234, 0x5678, "Board");

            for (byte n = 1; n <= 2; n++)
            {
                byte[] frame = new byte[64];
                frame[0] = 3;
                frame[1] = n;
                frame[2] = (byte)(n + 1);
                frame[63] = 0x0F;
                Console.WriteLine("WRITE_Frame: " + writer.WRITE_Frame(frame));
                byte[] read = new byte[64];
                byte status = writer.Read_Frame(ref read);
                Console.WriteLine("Read_Frame: " + status + ", bytes " + BitConverter.ToString(read, 0, 3));
            }
            Console.WriteLine("test3: " + writer.test3());
            Console.WriteLine("test4: " + writer.test4());
            Console.WriteLine("test5: " + writer.test5());
            Console.WriteLine("collectDebug: \"" + writer.collectDebug() + "\"");
            // Asking a second time is expected to print an empty string, as the count was cleared
            // by the first call.
            Console.WriteLine("collectDebug: \"" + writer.collectDebug() + "\"");

            // No listed board has this product name, so the stream stays null and each report call
            // returns false.
            usbWriter other = new usbWriter(0x1234, 0x5678, "Other board");
            Console.WriteLine("Other board WRITE_Frame: " + other.WRITE_Frame(new byte[64]));
        }
    }
}
