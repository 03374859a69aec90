/*
 * Frames 64-byte reports for a USB device through the base class's single- and multi-report read
 * and write calls. Byte 0 of a frame holds a length, byte 62 a one-byte additive checksum and byte
 * 63 an XOR mask. WRITE_Frame can add the checksum and mask before sending, and Read_Frame
 * reverses them and reports status bits. The test methods send a command byte with a patterned
 * payload and compare the device's reply with an expected pattern, while collectDebug asks for a
 * length-prefixed ASCII string.
 */
using System.Text;


namespace TALDAREN.Com
{
    public class usbWriter : ElnoNex
    {
        public usbWriter(int vid, int pid)
            : base(vid, pid)
        {
        }

        public usbWriter(int vid, int pid, string product_string)
            : base(vid, pid, product_string)
        {
        }

        /// <summary>
        /// Sums byte 0 and bytes 1 to length-1 with byte wraparound, adding each byte before it is
        /// masked, so the checksum covers the plain data. For example, a length of 3 with bytes
        /// 0x10 and 0x20 gives 0x33. Bytes at the length index and beyond are not masked.
        /// </summary>
        private void GenCheckSum(ref byte[] outputBuffer)
        {
            byte checksum = outputBuffer[0];

            for (int i = 1; i < outputBuffer[0]; i++)
            {
                checksum += outputBuffer[i];
                outputBuffer[i] = (byte)(outputBuffer[i] ^ outputBuffer[63]);
            }

            outputBuffer[62] = checksum;
        }

        /// <summary>
        /// Reverses GenCheckSum by unmasking each byte first and then adding it, so a frame built
        /// by GenCheckSum with the same mask passes. The buffer stays unmasked in place whether or
        /// not the check passes.
        /// </summary>
        private bool CheckRead(ref byte[] inBuffer)
        {
            byte checksum = inBuffer[0];

            for (int i = 1; i < inBuffer[0]; i++)
            {
                inBuffer[i] = (byte)(inBuffer[i] ^ inBuffer[63]);
                checksum += inBuffer[i];
            }

            if (checksum == inBuffer[62])
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Arrays are passed by reference, so the checksum step changes the caller's array in
        /// place. With Check false the frame is sent exactly as given.
        /// </summary>
        public bool WRITE_Frame(byte[] outputBuffer, bool Check = true)
        {
            if (Check)
            {
                GenCheckSum(ref outputBuffer);
            }
            return this.writeSingleReportToDevice(outputBuffer);
        }

        /// <summary>
        ///  read byte array with possibility of checksum
        /// </summary>
        /// <param name="inputBuffer"></param>
        /// <param name="Check"></param>
        /// <returns>
        /// bit 0 = communication status
        /// </returns>
        public byte Read_Frame(ref byte[] inputBuffer, bool Check = true)
        {
            // Status bits: 0 means a good read. Bit 0 (value 1) marks a failed transfer and is
            // returned at once without a checksum check. Bit 1 (value 2) marks a checksum mismatch
            // on data that was read.
            byte retval = 0x00;
            bool successInput = this.readSingleReportFromDevice(ref inputBuffer);
            if (!successInput)
            {
                retval |= 0b00000001;
                return retval;
            }
            if (Check)
            {
                if (!CheckRead(ref inputBuffer))
                {
                    retval |= 0b00000010;
                }
            }
            return retval;
        }

        public bool test3()
        {
            byte[] data = new byte[64];
            byte[] rData = new byte[8192];
            // Command 0x82 with bytes 1 to 63 set to 0 through 62; the device is expected to
            // answer with 128 reports.
            data[0] = 0x82;
            int x;
            byte j = 0;
            for (x = 1; x < 64; x++)
            {
                data[x] = j;
                j++;
            }

            bool success = this.writeSingleReportToDevice(data);

            if (success)
            {
                success = this.readMultipleReportsFromDevice(ref rData, 128);

                if (!success)
                    return false;

                // In each of the 128 blocks of 64 bytes, the first 63 bytes must equal the block
                // index. For example, block 5 covers rData[320..382] and must hold 5 in each byte.
                for (int i = 0; i < 128; i++)
                {
                    for (x = 0; x < 63; x++)
                    {
                        if (rData[x + (i * 64)] != i)
                            return false;
                    }

                    success = true;
                }
            }

            return success;
        }

        public bool test4()
        {
            byte[] data = new byte[8192];
            byte[] rData = new byte[64];
            data[0] = 0x83;
            byte j = 0;
            byte i;
            int x = 1;
            // The first report is command 0x83 followed by 63 zero bytes, because j stays 0 here.
            // The next loop fills reports 1 to 127 with their own index, so x ends at 64 + 127*64
            // = 8192, the full buffer.
            for (i = 1; i < 64; i++)
            {
                data[x] = j;
                x++;
            }

            for (j = 1; j < 128; j++)
            {
                for (i = 0; i < 64; i++)
                {
                    data[x] = j;
                    x++;
                }
            }

            bool success = this.writeMultipleReportsToDevice(data, 128);

            if (!success)
                return false;

            success = this.readSingleReportFromDevice(ref rData);

            if (!success)
                return false;

            // The single reply must hold the values 0 to 63 in order.
            for (x = 0; x < 64; x++)
            {
                if (rData[x] != x)
                    return false;
            }

            success = true;

            return true;
        } // Eof test 4

        public bool test5()
        {
            byte[] data = new byte[8192];
            byte[] rData = new byte[8192];
            // Sends the same 128-report payload as test4 under command 0x84, but reads a
            // 128-report reply and checks it the same way as test3.
            data[0] = 0x84;
            byte j = 0;
            byte i;
            int x = 1;
            for (i = 1; i < 64; i++)
            {
                data[x] = j;
                x++;
            }

            for (j = 1; j < 128; j++)
            {
                for (i = 0; i < 64; i++)
                {
                    data[x] = j;
                    x++;
                }
            }

            bool success = this.writeMultipleReportsToDevice(data, 128);

            if (success)
            {
                success = this.readMultipleReportsFromDevice(ref rData, 128);

                if (!success)
                    return false;

                for (i = 0; i < 128; i++)
                {
                    for (x = 0; x < 63; x++)
                    {
                        if (rData[x + (i * 64)] != i)
                            return false;
                    }

                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Get debug strings
        /// </summary>
        /// <returns>return string if available</returns>
        /// <returns>return string.empty or null if n/a</returns>
        public string collectDebug()
        {
            byte[] data = new byte[64];
            byte[] rdata = new byte[64];
            // Command 0x10 asks for a debug string; byte 0 of the reply gives its length.
            data[0] = 0x10;
            this.writeSingleReportToDevice(data);
            this.readSingleReportFromDevice(ref rdata);
            if (rdata[0] == 0)
            {
                return string.Empty;
            }
            // A length above 63 would run past the 64-byte reply, so only lengths from 1 to 63 are
            // decoded, starting at index 1.
            if (rdata[0] > 63)
            {
                return string.Empty;
            }
            else
            {
                return Encoding.ASCII.GetString(rdata, 1, rdata[0]);
            }
        } //eof collectDebug
    }
}
