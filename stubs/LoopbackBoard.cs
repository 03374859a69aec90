// Stand-in for the USB HID board, which no machine here has: a HidSharp device list, device
// and stream that answer each report as the board's firmware does (see usbWriter.cs).
using System;
using System.Collections.Generic;
using System.Text;
using HidSharp;


namespace TALDAREN.Com.Stubs
{
    public class LoopbackBoardList : DeviceList
    {
        private readonly Device[] boards;

        public LoopbackBoardList(params LoopbackBoard[] boards)
        {
            this.boards = boards;
        }

        public override IEnumerable<Device> GetAllDevices()
        {
            return boards;
        }

        public override bool AreDriversBeingInstalled
        {
            get { return false; }
        }
    }

    public class LoopbackBoard : HidDevice
    {
        private readonly int vid;
        private readonly int pid;
        private readonly string product;

        public LoopbackBoard(int vid, int pid, string product)
        {
            this.vid = vid;
            this.pid = pid;
            this.product = product;
        }

        public override int VendorID { get { return vid; } }
        public override int ProductID { get { return pid; } }
        public override int ReleaseNumberBcd { get { return 0x0100; } }
        public override string DevicePath { get { return "loopback:" + product; } }

        public override string GetFileSystemName() { return DevicePath; }
        public override int GetMaxInputReportLength() { return 65; }
        public override int GetMaxOutputReportLength() { return 65; }
        public override int GetMaxFeatureReportLength() { return 0; }
        public override string GetProductName(GetStringFlags flags) { return product; }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new LoopbackBoardStream(this);
        }
    }

    public class LoopbackBoardStream : HidStream
    {
        private readonly Queue<byte[]> replies = new Queue<byte[]>();
        private List<byte[]> block;
        private int received;

        public LoopbackBoardStream(HidDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Both timeouts are stored but ignored here, unlike HidSharp, which waits up to
        /// ReadTimeout for a report before it throws.
        /// </summary>
        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        public override void Flush()
        {
        }

        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // An empty queue throws TimeoutException at once in this stub, where HidSharp would
            // block until the timeout ran out.
            if (replies.Count == 0)
            {
                throw new TimeoutException();
            }
            buffer[offset] = 0;
            Array.Copy(replies.Dequeue(), 0, buffer, offset + 1, 64);
            return 65;
        }

        // Byte offset holds the report id; the report is the 64 bytes after it.
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] report = new byte[64];
            Array.Copy(buffer, offset + 1, report, 0, 64);
            if (block == null && report[0] == 0x10)
            {
                byte[] reply = new byte[64];
                if (received > 0)
                {
                    string text = "received " + received + " reports";
                    reply[0] = (byte)text.Length;
                    Encoding.ASCII.GetBytes(text, 0, text.Length, reply, 1);
                }
                received = 0;
                replies.Enqueue(reply);
                return;
            }
            received++;
            if (block != null)
            {
                block.Add(report);
                if (block.Count == 128)
                {
                    EndBlock();
                }
            }
            else if (report[0] == 0x82)
            {
                for (int i = 0; i < 128; i++)
                {
                    byte[] reply = new byte[64];
                    Array.Fill(reply, (byte)i);
                    replies.Enqueue(reply);
                }
            }
            else if (report[0] == 0x83 || report[0] == 0x84)
            {
                block = new List<byte[]> { report };
            }
            else
            {
                replies.Enqueue(report);
            }
        }

        // The first report's command byte counts as 0.
        private void EndBlock()
        {
            byte command = block[0][0];
            block[0][0] = 0;
            if (command == 0x84)
            {
                block.ForEach(replies.Enqueue);
            }
            else
            {
                bool plain = true;
                for (int k = 0; k < 128; k++)
                {
                    plain &= Array.TrueForAll(block[k], b => b == k);
                }
                byte[] reply = new byte[64];
                for (int x = 0; x < 64; x++)
                {
                    reply[x] = plain ? (byte)x : (byte)0;
                }
                replies.Enqueue(reply);
            }
            block = null;
        }
    }
}
