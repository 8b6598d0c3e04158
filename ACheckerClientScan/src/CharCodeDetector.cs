/*
 * Guesses the text encoding of the first datasize bytes of a buffer and returns a name that
 * Encoding.GetEncoding accepts, or null when the bytes do not look like text. It tries a UTF-16
 * pattern on the first bytes, then a 7-bit pass that settles ASCII and ISO-2022-JP. From the first
 * byte outside that range, it scores the rest as UTF-8, Shift_JIS and EUC-JP and picks the best
 * score, where -1 rules an encoding out. datasize must not exceed data.Length.
 */
namespace ACheckerClientScan
{
    public class CharCodeDetector
    {
        public static string DetectCharCode(byte[] data, int datasize)
        {
            // The lookahead bytes default to 0 past the end, so short buffers are not indexed out
            // of range.
            byte b1 = datasize > 0 ? data[0] : (byte)0;
            byte b2 = datasize > 1 ? data[1] : (byte)0;
            byte b3 = datasize > 2 ? data[2] : (byte)0;
            byte b4 = datasize > 3 ? data[3] : (byte)0;

            //　文字以外の除外のための処理
            if (datasize >= 2 && datasize % 2 == 0)
            {
                // Only even lengths are tried as UTF-16, and only when the first character is a
                // printable 7-bit byte paired with a zero byte. For example, 41 00 42 00 gives
                // "utf-16" (little-endian) and 00 41 00 42 gives "utf-16BE".
                if (data[0] == 0)
                {
                    if (data[1] > 3 && data[1] < 0x7f && (datasize == 2 || data[2] == 0))
                    {
                        return "utf-16BE";
                    }
                }
                else if (data[1] == 0 && data[0] > 3 && data[0] < 0x7f)
                {
                    if ((datasize == 2 || data[3] == 0))
                    {
                        return "utf-16";
                    }
                }
            }
            // The 7-bit pass stops at the first byte below 0x03 or at 0x7f and above, leaving i
            // there. An escape byte (0x1b) followed by one of the listed sequences counts toward
            // iKanji, and i skips over the sequence.
            int i = 0, iKanji = 0;
            for (; i < datasize; ++i)
            {

                //　文字以外の除外のための処理
                b1 = data[i];
                if (b1 < 0x03 || b1 >= 0x7f)
                {
                    break;
                }
                if (b1 == 0x1b)
                {
                    b2 = (i + 1 < datasize) ? data[i + 1] : (byte)0;
                    b3 = (i + 2 < datasize) ? data[i + 2] : (byte)0;
                    b4 = (i + 3 < datasize) ? data[i + 3] : (byte)0;
                    if (b2 == 0x24)
                    {
                        if (b3 == 0x40 || b3 == 0x42)
                        {
                            ++iKanji;
                            i += 2;
                        }
                        else if (b3 == 0x28)
                        {
                            switch (b4)
                            {
                                case 0x44:

                                case 0x4f:

                                case 0x51:

                                case 0x50:
                                    {
                                        ++iKanji; i += 3;
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                    }
                    else if (b2 == 0x26)
                    {
                        if (b3 == 0x40)
                        {
                            ++iKanji;
                            i += 2;
                        }
                    }
                    else if (b2 == 0x28)
                    {
                        if (b3 == 0x4A || b3 == 0x49 || b3 == 0x42)
                        {
                            ++iKanji;
                            i += 2;
                        }
                    }
                }
            }
            // If every byte was 7-bit, any counted escape sequence means ISO-2022-JP and otherwise
            // ASCII; datasize 0 also ends here as "ascii".
            if (i == datasize)
            {
                if (iKanji > 0)
                {
                    return "iso-2022-jp";
                }
                return "ascii";
            }

            // odd is shared by all three scoring passes and is not reset between them, so each
            // pass starts with the value the previous one left. It changes how much each
            // multi-byte character adds to a score.
            bool odd = false;
            int originalPosition = i;
            int uniCount = 0;

            //　文字以外の除外のための処理
            for (; i < datasize; i++)
            {
                b1 = data[i];
                // From the first non-7-bit byte on, any byte below 0x03, 0x7f or 0xff returns null
                // at once. This check runs before the skip below, so it still applies after UTF-8
                // has been ruled out.
                if (b1 < 0x03 || b1 == 0x7f || b1 == 0xff)
                {
                    return null;
                }

                //　UTF-8
                if (b1 < 128 || uniCount < 0)
                    continue;
                b2 = (i + 1 < datasize) ? data[i + 1] : (byte)0;
                // Lead bytes 0xc2–0xdf take one continuation byte (0x80–0xbf), 0xe0–0xef take two
                // and 0xf0–0xf4 take three. Any other high byte, or a bad continuation byte, sets
                // uniCount to -1. For example, E3 81 82 with odd false adds 3 and sets odd.
                if ((b1 < 0xc2 || b1 >= 0xf5))
                {
                    uniCount = -1;
                }
                else if (b1 < 0xe0)
                {
                    if (b2 >= 0x80 && b2 <= 0xbf)
                    {
                        if (!odd)
                        {
                            uniCount += 2;
                        }
                        else
                        {
                            uniCount++;
                            odd = false;
                        }
                        i++;
                    }
                    else
                        uniCount = -1;
                }
                else if (b1 < 0xf0)
                {
                    b3 = (i + 2 < datasize) ? data[i + 2] : (byte)0;
                    if (b2 >= 0x80 && b2 <= 0xbf && b3 >= 0x80 && b3 <= 0xbf)
                    {
                        if (odd)
                        {
                            uniCount += 4;
                        }
                        else
                        {
                            uniCount += 3; odd = true;
                        }
                        i += 2;
                    }
                    else
                        uniCount = -1;
                }
                else
                {
                    b3 = (i + 2 < datasize) ? data[i + 2] : (byte)0;
                    b4 = (i + 3 < datasize) ? data[i + 3] : (byte)0;
                    if (b2 >= 0x80 && b2 <= 0xbf && b3 >= 0x80 && b3 <= 0xbf && b4 >= 0x80 && b4 <= 0xbf)
                    {
                        if (odd)
                        {
                            uniCount += 6;
                        }
                        else
                        {
                            uniCount += 4; odd = true;
                        }
                        i += 3;
                    }
                    else
                        uniCount = -1;
                }
            }
            // Each scoring pass restarts at the first non-7-bit byte.
            i = originalPosition;

            int sjisCount = 0;

            //　文字以外の除外のための処理
            while (sjisCount >= 0 && i < datasize)
            {
                b1 = data[i];
                i++;
                //　Shift_JIS
                if (b1 < 0x80)
                    continue;
                // For Shift_JIS, 0x80, 0xa0 and 0xfd and above are invalid. Bytes 0x81–0x9f and
                // 0xe0–0xfc lead a two-byte character whose trail must be 0x40–0xfc other than
                // 0x7f. The remaining 0xa1–0xdf are single bytes, each scoring one unless odd is
                // set, in which case odd is cleared instead.
                if (b1 == 0x80 || b1 == 0xa0 || b1 >= 0xfd)
                {
                    sjisCount = -1; break;
                }
                if ((b1 > 0x80 && b1 < 0xa0) || b1 > 0xdf)
                {

                    b2 = (i < datasize) ? data[i] : (byte)0;
                    if (b2 < 0x40 || b2 == 0x7f || b2 > 0xFC)
                    {
                        sjisCount = -1; break;
                    }
                    else
                    {
                        if (odd)
                        {
                            sjisCount += 2;
                        }
                        else
                        {
                            sjisCount++; odd = true;
                        }
                        i++;
                    }
                    continue;
                }
                if (odd)
                {
                    odd = false; continue;
                }
                sjisCount++;

            }
            i = originalPosition;

            int eucCount = 0;
            //　文字以外の除外のための処理
            while (eucCount >= 0 && i < datasize)
            {
                b1 = data[i];
                i++;
                //　EUC-JP
                if (b1 < 0x80)
                    continue;
                b2 = (i < datasize) ? data[i] : (byte)0;
                // For EUC-JP, 0x8e needs a trail byte in 0xa1–0xdf, and 0x8f needs the following
                // bytes at 0xa1 or above. Any other high byte needs itself and its trail at 0xa1
                // or above. A failure sets -1 and stops the pass.
                if (b1 == 0x8e)
                {
                    if (b2 < 0xA1 || b2 > 0xDF)
                    {
                        eucCount = -1;
                        break;
                    }
                    else
                    {
                        if (!odd)
                        {
                            eucCount += 2;
                        }
                        else
                        {
                            eucCount++; odd = false;
                        }
                        i++;
                    }
                }
                else if (b1 == 0x8f)
                {
                    if (b2 < 0xA1 ||
                        (i + 1 < datasize && data[i + 1] < 0xa1))
                    {
                        eucCount = -1;
                        break;
                    }
                    else
                    {
                        if (odd)
                        {
                            eucCount += 3;
                        }
                        else
                        {
                            eucCount++; odd = true;
                        }
                        i += 2;
                    }
                }
                else if (b1 < 0xa1 || b2 < 0xa1)
                {
                    eucCount = -1; break;
                }
                else
                {
                    if (odd)
                    {
                        eucCount += 2;
                    }
                    else
                    {
                        eucCount++; odd = true;
                    }
                    i++;
                }
            }

            // EUC-JP wins only with a score strictly above both others, and UTF-8 wins a tie with
            // Shift_JIS. For example, uniCount 3, sjisCount 3 and eucCount 2 give "utf-8". When
            // all three are -1, the result is null.
            if (eucCount > sjisCount && eucCount > uniCount)
            {
                return "euc-jp";
            }
            else if (uniCount >= sjisCount && uniCount > -1)
            {
                return "utf-8";
            }
            else if (sjisCount > -1)
            {
                return "shift-jis";
            }
            return null;
        }
    }
}
