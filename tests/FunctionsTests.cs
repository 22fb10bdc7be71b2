/*
 * Checks the SW-P-08 helpers in Functions against worked byte arrays: building a framed routing or
 * interrogate message, doubling 0x10 on the wire, validating a received message's count and
 * checksum, collapsing doubled 0x10 bytes and finding the end delimiter.
 */
namespace MelreRex.Tests;

public class FunctionsTests
{
    [Fact]
    public void RoutingMessageIsFramedWithCountAndChecksum()
    {
        // Source 3 and destination 5 go out zero-based as 02 and 04, level 1 as 00; count 05
        // covers the five payload bytes, and 02+04+02+05 = 0x0D gives checksum 0x100-0x0D = 0xF3.
        Assert.Equal(new byte[] { 0x10, 0x02, 0x02, 0x00, 0x00, 0x04, 0x02, 0x05, 0xF3, 0x10, 0x03 },
            Functions.GetRoutingMessage(3, 5, 1));
    }

    [Fact]
    public void EveryTenInAFrameGoesOutDoubled()
    {
        Assert.Equal(new byte[] { 0x10, 0x02, 0x02, 0x00, 0x00, 0x10, 0x10, 0x10, 0x10, 0x05, 0xD9, 0x10, 0x03 },
            Functions.GetRoutingMessage(17, 17, 1));
        // Checksum 0x10, then level 17.
        Assert.Equal(new byte[] { 0x10, 0x02, 0x02, 0x00, 0x00, 0x74, 0x75, 0x05, 0x10, 0x10, 0x10, 0x03 },
            Functions.GetRoutingMessage(118, 117, 1));
        // Level 17 goes out zero-based as 0x10 and is doubled; 15+10+02 = 0x27 gives checksum
        // 0xD9.
        Assert.Equal(new byte[] { 0x10, 0x02, 0x15, 0x10, 0x10, 0x02, 0xD9, 0x10, 0x03 },
            Functions.GetInterrogateAllCrosspointsMessage(17));
    }

    [Theory]
    [InlineData(true, new byte[] { 0x02, 0x00, 0x00, 0x04, 0x02, 0x05, 0xF3 })]
    [InlineData(false, new byte[] { 0x02, 0x00, 0x00, 0x04, 0x02, 0x06, 0xF2 })] // wrong count
    [InlineData(false, new byte[] { 0x02, 0x00, 0x00, 0x04, 0x02, 0x05, 0xF4 })] // wrong checksum
    [InlineData(false, new byte[] { 0x05, 0xFB })] // fewer than 3 bytes
    public void ValidateCommandChecksCountChecksumAndLength(bool valid, byte[] message)
    {
        Assert.Equal(valid, Functions.ValidateCommand(message.ToList()));
    }

    [Fact]
    public void RemoveDoubleTensCollapsesEachPairOnce()
    {
        var message = new List<byte> { 0x10, 0x10, 0x10, 0x10 };
        message.RemoveDoubleTens();
        Assert.Equal(new byte[] { 0x10, 0x10 }, message);
    }

    [Fact]
    public void DelimiterAfterEscapedTenIsPassedOver()
    {
        var message = new List<byte> { 0x02, 0x10, 0x10, 0x03, 0x05, 0xE6, 0x10, 0x03 };
        // Index 6 is the 0x10 of the real end pair; the 03 at index 3 follows an escaped 0x10 and
        // is payload.
        Assert.Equal(6, Functions.GetDelimiterPosition(message, Functions.END_OF_MESSAGE));

        // An escaped 0x10 as the last byte leaves three 0x10 before the 03.
        message = new List<byte> { 0x04, 0x00, 0x00, 0x73, 0x74, 0x05, 0x10, 0x10, 0x10, 0x03 };
        Assert.Equal(8, Functions.GetDelimiterPosition(message, Functions.END_OF_MESSAGE));
    }
}
