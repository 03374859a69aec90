using Xunit;


namespace TALDAREN.Com.Tests
{
    public class usbWriterTests
    {
        [Fact]
        public void NotAttachedBoardFailsEveryCall()
        {
            usbWriter writer = new usbWriter(0x1234, 0x5678);
            byte[] frame = new byte[64];

            Assert.False(writer.WRITE_Frame(frame));
            Assert.Equal(0x01, writer.Read_Frame(ref frame));
            Assert.False(writer.test3());
            Assert.Equal(string.Empty, writer.collectDebug());
        }
    }
}
