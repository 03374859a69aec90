/*
 * These xUnit tests drive usbWriter against a loopback board and check its return values and
 * statuses. Each test calls OpenBoard first, so it gets a new device list and a new stream with no
 * queued replies or counts left over from earlier tests.
 */
using TALDAREN.Com.Stubs;
using Xunit;


namespace TALDAREN.Com.Tests
{
    // ElnoNex.Devices is static, so every test that sets it stays in this class.
    public class usbWriterTests
    {
        /// <summary>
        /// OpenDeviceDirectly builds a new LoopbackBoardStream on each open, so the returned writer
        /// starts with empty queues.
        /// </summary>
        private static usbWriter OpenBoard()
        {
            ElnoNex.Devices = new LoopbackBoardList(new LoopbackBoard(0x1234, 0x5678, "Board"));
            return new usbWriter(0x1234, 0x5678, "Board");
        }

        private static byte[] Frame()
        {
            byte[] frame = new byte[64];
            frame[0] = 3;
            frame[1] = 1;
            frame[2] = 2;
            frame[63] = 0x0F;
            return frame;
        }

        [Fact]
        public void FrameRoundTrip()
        {
            usbWriter writer = OpenBoard();
            byte[] frame = Frame();

            Assert.True(writer.WRITE_Frame(frame));
            // WRITE_Frame changes the caller's array in place. After the call, bytes 1 and 2 read
            // 0x0E and 0x0D and byte 62 reads 6, while the board echoes the original bytes back.
            Assert.Equal(new byte[] { 3, 0x0E, 0x0D }, frame[0..3]);
            Assert.Equal(6, frame[62]);

            byte[] read = new byte[64];
            Assert.Equal(0, writer.Read_Frame(ref read));
            Assert.Equal(new byte[] { 3, 1, 2 }, read[0..3]);
        }

        [Fact]
        public void UncheckedFrameFailsTheChecksum()
        {
            usbWriter writer = OpenBoard();
            byte[] read = new byte[64];

            Assert.True(writer.WRITE_Frame(Frame(), false));
            // The write itself succeeds, but reading the echoed frame back gives status 0x02
            // instead of 0.
            Assert.Equal(0x02, writer.Read_Frame(ref read));
        }

        [Fact]
        public void ReadWithNothingToReadFails()
        {
            usbWriter writer = OpenBoard();
            byte[] read = new byte[64];

            // Nothing is queued, so the stream throws, readMultipleReportsFromDevice returns
            // false, and Read_Frame reports 0x01.
            Assert.Equal(0x01, writer.Read_Frame(ref read));
        }

        [Fact]
        public void SelfTestsPass()
        {
            usbWriter writer = OpenBoard();

            Assert.True(writer.test3());
            Assert.True(writer.test4());
            Assert.True(writer.test5());
        }

        [Fact]
        public void CollectDebugReturnsTheCountThenEmpty()
        {
            usbWriter writer = OpenBoard();
            writer.test3();

            // The stub counts each written report except a 0x10 query, then answers that query
            // with the count and clears it, so the second call gets an empty reply.
            Assert.Equal("received 1 reports", writer.collectDebug());
            Assert.Equal(string.Empty, writer.collectDebug());
        }

        [Fact]
        public void NoBoardWithThatProductStringFailsEveryCall()
        {
            // This call only installs the board list; the writer it returns is discarded.
            OpenBoard();
            usbWriter writer = new usbWriter(0x1234, 0x5678, "Other board");
            byte[] frame = new byte[64];

            Assert.False(writer.WRITE_Frame(frame));
            Assert.Equal(0x01, writer.Read_Frame(ref frame));
            Assert.False(writer.test3());
            Assert.Equal(string.Empty, writer.collectDebug());
        }
    }
}
