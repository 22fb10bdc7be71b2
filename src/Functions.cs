using System.Collections.Generic;
using System.Linq;

namespace MelreRex;

internal static class Functions
{
    internal static readonly byte[] START_OF_MESSAGE = { 0x10, 0x02 };

    internal static readonly byte[] END_OF_MESSAGE = { 0x10, 0x03 };

    internal static readonly byte[] ESCAPE_SEQUENCE = { 0x10, 0x10 };

    internal static readonly byte[] ACK = { 0x10, 0x06 };
    internal static readonly byte[] NAK = { 0x10, 0x15 };

    private const byte CONNECT_COMMAND = 0x02;
    private const byte INTERROGATE_DESTINATION_CROSSPOINT_COMMAND = 0x01;
    private const byte INTERROGATE_ALL_CROSSPOINTS_COMMAND = 0x15;
    private const byte INTERROGATE_SOURCE_NAMES_COMMAND = 0x64;
    private const byte INTERROGATE_DESTINATION_NAMES_COMMAND = 0x66;

    internal static IEnumerable<byte> GetRoutingMessage(ushort source, ushort destination, ushort level)
    {
        // Each source or destination number is sent as number minus 1, so 17 goes out as 0x10 and
        // CalculateMessage doubles it.
        return CalculateMessage(new[]
        {
            CONNECT_COMMAND,
            (byte)(level - 1),
            (byte)0x00,
            (byte)(destination - 1),
            (byte)(source - 1),
        });
    }

    internal static IEnumerable<byte> GetInterrogateAllCrosspointsMessage(ushort level) =>
        CalculateMessage(new[]
        {
            INTERROGATE_ALL_CROSSPOINTS_COMMAND,
            (byte)(level - 1),
        });

    /// <summary>
    /// Destination 17 goes out as 0x10, which CalculateMessage doubles.
    /// </summary>
    internal static IEnumerable<byte> GetInterrogateDestinationCrosspointMessage(ushort destination, ushort level)
    {
        return CalculateMessage(new[]
        {
            INTERROGATE_DESTINATION_CROSSPOINT_COMMAND,
            (byte)(level - 1),
            (byte)0x00,
            (byte)(destination - 1),
        });
    }

    internal static IEnumerable<byte> GetInterrogateAllSourceNamesMessage(ushort level) =>
        CalculateMessage(new[]
        {
            INTERROGATE_SOURCE_NAMES_COMMAND,
            (byte)(level - 1),
        });

    internal static IEnumerable<byte> GetInterrogateAllDestinationNamesMessage(ushort level) =>
        CalculateMessage(new[]
        {
            INTERROGATE_DESTINATION_NAMES_COMMAND,
            (byte)(level - 1),
        });

    /// <summary>
    /// Frame layout: start, payload, payload count, checksum, end. For example, payload {02 00 00
    /// 04 02} gives count 05, and the byte sum 0x0D gives checksum 0xF3: 10 02 02 00 00 04 02 05 F3
    /// 10 03. Every 0x10 between start and end goes out doubled.
    /// </summary>
    private static IEnumerable<byte> CalculateMessage(IEnumerable<byte> payload)
    {
        var list = payload.ToList();

        byte[] quantityBytes = { (byte)list.Count };

        var lenAndData = list.Concat(quantityBytes).ToList();
        byte[] checksumValue = { CalculateCheckSum(lenAndData) };

        return START_OF_MESSAGE.Concat(lenAndData.Concat(checksumValue).SelectMany(b => b == 0x10 ? ESCAPE_SEQUENCE : new[] { b })).Concat(END_OF_MESSAGE);
    }

    /// <summary>
    /// This is the two's complement of the byte sum, wrapping at 256. Adding every byte plus the
    /// checksum gives 0.
    /// </summary>
    private static byte CalculateCheckSum(IEnumerable<byte> data) => data.Aggregate((byte)0, (a, b) => (byte)(a + ~b + 1));

    /// <summary>
    /// The message is expected without start and end bytes. Its second-to-last byte must equal the
    /// count minus 2, and its last byte must be the checksum of everything before it. Fewer than 3
    /// bytes is rejected.
    /// </summary>
    internal static bool ValidateCommand(List<byte> message)
    {
        int messageLen = message.Count;

        if (messageLen < 3)
        {
            return false;
        }

        byte lenByte = message.ElementAt(messageLen - 2);
        int len = messageLen - 2;
        byte checksumByte = message.ElementAt(messageLen - 1);
        byte calculatedChecksum = CalculateCheckSum(message.GetRange(0, messageLen - 1));

        return (lenByte == len) && (checksumByte == calculatedChecksum);
    }

    /// <summary>
    /// Each 0x10 0x10 pair loses one byte, changing the list in place.
    /// </summary>
    internal static void RemoveDoubleTens(this IList<byte> message)
    {
        //We'll need this "cursor" to specify where to start looking for the pattern in each cycle.
        int cursor = 0;

        int position;
        do
        {
            position = message.Skip(cursor).PatternAt(ESCAPE_SEQUENCE);

            if (position >= 0)
            {
                message.RemoveAt(cursor + position);

                // Moving past the remaining 0x10 keeps it from pairing again, so 10 10 10 10
                // becomes 10 10.
                cursor = cursor + position + 1;
            }
        } while (position >= 0);
    }

    internal static int GetDelimiterPosition(List<byte> message, byte[] delimiter)
    {
        int cursor = 0;
        int delimiterPosition = message.PatternAt(cursor, delimiter);

        //The pattern we are looking for has not been found, thus we return -1.
        //If position is 0 it means the pattern is at the beginning of the list, and as it is not preceeded by anything, it is not the pattern we are looking for.
        if (delimiterPosition <= 0)
        {
            return delimiterPosition;
        }

        do
        {
            //We found the pattern we are looking for if an even number of 0x10 precede it, i.e. only whole escape sequences 0x10 0x10.
            var tens = 0;
            while (delimiterPosition - tens > 0 && message[delimiterPosition - tens - 1] == 0x10)
            {
                tens++;
            }

            if (tens % 2 == 0)
            {
                return delimiterPosition;
            }

            // The 0x10 before this match was escaped data, so the search resumes after both
            // delimiter bytes.
            cursor = delimiterPosition + 2;
            delimiterPosition = message.PatternAt(cursor, delimiter);
        } while (delimiterPosition >= 0);

        //If the pattern is not found.
        return -1;
    }
}
