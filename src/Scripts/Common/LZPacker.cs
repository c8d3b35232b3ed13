/*
 * Compresses and expands byte buffers with an LZ scheme: a 5-byte header holds two magic bytes and
 * the uncompressed size, followed by tokens that are either a run of literal bytes or a
 * back-reference into output already produced. Encode always writes the current magic, and Decode
 * accepts that magic or an older one and picks the matching bit layout. The layout lives in static
 * fields that initLzParams sets at the start of each call, and FindLongestMatch supplies Encode's
 * back-references.
 */
using UnityEngine;

public static class LZPacker {
    public const int LZ_MAGIC_NUMBER = 0x7889; //30857

    private const int LZ_LENGTH_BITS = 5;
    private const int LZ_MIN_WORD_LENGTH = 3;

    private const int LZ_MAGIC_NUMBER_SAVE_VERSION_1 = 0x7887; //30855
    private const int LZ_LENGTH_BITS_SAVE_VERSION_1 = 6;
    private const int LZ_MIN_WORD_LENGTH_SAVE_VERSION_1 = 3;

    static int lzLengthBits;
    static int lzLengthMask;
    static int lzMaxDistance;
    static int lzMinWordLength;
    static int lzMaxWorldLength;

    /// <summary>
    /// A match token is two bytes: a flag bit, then 15 bits split between distance and length, with
    /// the length code in the low lzLengthBits of the second byte. With 5 bits the mask is 31, the
    /// distance limit is 1 &lt;&lt; 10 = 1024, and lengths 2..33 map to codes 0..31. The older
    /// 6-bit layout gives mask 63, limit 512 and lengths up to 65.
    /// </summary>
    static void initLzParams(int lengthBits, int minWordLength) {
        lzLengthBits = lengthBits;
        lzMinWordLength = minWordLength;

        lzLengthMask = (1 << lzLengthBits) - 1;
        lzMaxDistance = 1 << (15 - lzLengthBits);
        lzMaxWorldLength = (1 << lzLengthBits) + lzMinWordLength - 2;
    }

    /// <summary>
    /// Candidates start from searchFrom up to searchTo - minMatchLength, and a comparison may run
    /// on into the pattern itself, which Decode's byte-by-byte copy reproduces. Returns the first
    /// position that matches all patternLength bytes, otherwise the earliest position with the
    /// longest match of at least minMatchLength, otherwise -1.
    /// </summary>
    private static int FindLongestMatch(byte[] buffer, int searchFrom, int searchTo, int patternPosition, int patternLength, int minMatchLength, out int matchLength) {
        int bestMatchLength = minMatchLength - 1;
        int bestMatchPosition = -1;

        int maxMatchStart = searchTo - minMatchLength;

        for (int searchPosition = searchFrom; searchPosition <= maxMatchStart; searchPosition++) {
            int currentMatchLength = 0;

            while (currentMatchLength < patternLength && buffer[searchPosition + currentMatchLength] == buffer[patternPosition + currentMatchLength]) {
                currentMatchLength++;
            }

            if (currentMatchLength >= patternLength) {
                matchLength = patternLength;
                return searchPosition;
            }

            if (currentMatchLength > bestMatchLength) {
                bestMatchLength = currentMatchLength;
                bestMatchPosition = searchPosition;
            }
        }

        matchLength = bestMatchLength;
        return bestMatchPosition;
    }

    public static int Encode(byte[] inputBuffer, int inputBufferSize, out byte[] outputBuffer) {
        int outOffset = 0;
        int currentRawCount = 0;

        initLzParams(LZ_LENGTH_BITS, LZ_MIN_WORD_LENGTH);

        // The worst case is all literals, which adds one count byte per 128 input bytes on top of
        // the data and the header.
        int realOutputChunkSize = 6 + (int)(inputBufferSize * (1f + 1f / 128));
        outputBuffer = new byte[realOutputChunkSize];

        outputBuffer[outOffset++] = LZ_MAGIC_NUMBER & 0xff;
        outputBuffer[outOffset++] = LZ_MAGIC_NUMBER >> 8;
        // The size is stored as three little-endian bytes, so only its low 24 bits are kept.
        outputBuffer[outOffset++] = (byte)(inputBufferSize & 0xff);
        outputBuffer[outOffset++] = (byte)((inputBufferSize >> 8) & 0xff);
        outputBuffer[outOffset++] = (byte)((inputBufferSize >> 16) & 0xff);

        int matchPosition, matchLength, distance;
        for (int i = 0; i < inputBufferSize; i++) {
            // A 2-byte match costs as much as extending an open literal run, but saves one byte
            // against starting a new run, so length 2 is accepted only when no run is pending.
            int minMatchLength = currentRawCount > 0 ? lzMinWordLength : lzMinWordLength - 1;
            int searchLength = Mathf.Min(inputBufferSize - i, lzMaxWorldLength);

            if (searchLength >= minMatchLength) {
                int searchFrom = Mathf.Max(0, i - (lzMaxDistance - 1));

                matchPosition = FindLongestMatch(inputBuffer, searchFrom, i, i, searchLength, minMatchLength, out matchLength);
                if (matchPosition >= 0) {
                    if (currentRawCount > 0) {
                        outputBuffer[outOffset++] = (byte)(currentRawCount - 1);
                        for (int j = 0; j < currentRawCount; j++) {
                            outputBuffer[outOffset++] = inputBuffer[i - currentRawCount + j];
                        }
                        currentRawCount = 0;
                    }

                    // Example: for "abcabcabc", bytes 0..2 are literals, and at i = 3 all six
                    // remaining bytes match at 0. This writes 02 'a' 'b' 'c', then 0x83 (distance
                    // 3) and 0x04 (6 - 2), eleven bytes with the header.
                    distance = i - matchPosition;

                    outputBuffer[outOffset++] = (byte)(0x80 | (distance & 0x7F));
                    outputBuffer[outOffset] = (byte)(((distance >> 7) << lzLengthBits) & (lzLengthMask ^ 0xFF));
                    outputBuffer[outOffset++] |= (byte)((matchLength - (lzMinWordLength - 1)) & lzLengthMask);

                    i += matchLength - 1;

                    continue;
                }
            }

            currentRawCount++;
            // A count byte holds 0..127 with the top bit clear, so a run is flushed when it
            // reaches 128 bytes, covering i - 127 through i.
            if (currentRawCount >= 0x80) {
                outputBuffer[outOffset++] = (byte)(currentRawCount - 1);
                for (int j = 1; j <= currentRawCount; j++) {
                    outputBuffer[outOffset++] = inputBuffer[i - currentRawCount + j];
                }
                currentRawCount = 0;
            }
        }

        if (currentRawCount > 0) {
            outputBuffer[outOffset++] = (byte)(currentRawCount - 1);
            for (int i = 0; i < currentRawCount; i++) {
                outputBuffer[outOffset++] = inputBuffer[inputBufferSize - currentRawCount + i];
            }
        }

        return outOffset;
    }

    public static int Decode(byte[] inputBuffer, int inputBufferSize, out byte[] outputBuffer) {
        int outOffset = 0;
        // The older magic is tested first, and input that is shorter than the header or has
        // neither magic gives an empty array and 0.
        if (inputBufferSize >= 5 && inputBuffer[0] == (LZ_MAGIC_NUMBER_SAVE_VERSION_1 & 0xff) && inputBuffer[1] == (LZ_MAGIC_NUMBER_SAVE_VERSION_1 >> 8)) {
            initLzParams(LZ_LENGTH_BITS_SAVE_VERSION_1, LZ_MIN_WORD_LENGTH_SAVE_VERSION_1);
        } else if (inputBufferSize >= 5 && inputBuffer[0] == (LZ_MAGIC_NUMBER & 0xff) && inputBuffer[1] == (LZ_MAGIC_NUMBER >> 8)) {
            initLzParams(LZ_LENGTH_BITS, LZ_MIN_WORD_LENGTH);
        } else {
            outputBuffer = new byte[0];
            return 0;
        }

        int outputBufferSize = inputBuffer[2] | (inputBuffer[3] << 8) | (inputBuffer[4] << 16);
        outputBuffer = new byte[outputBufferSize];

        int length, distance, i;
        for (int inOffset = 5; inOffset < inputBufferSize; inOffset++) {
            if ((inputBuffer[inOffset] & 0x80) == 0) {
                int rawLength = inputBuffer[inOffset] + 1;
                for (i = 0; i < rawLength; i++) {
                    outputBuffer[outOffset++] = inputBuffer[++inOffset];
                }
            } else {
                // The copy goes one byte at a time, so a distance shorter than the length repeats
                // recent output: distance 1 with length 5 repeats one byte five times.
                distance = (inputBuffer[inOffset] & 0x7F) | (((inputBuffer[++inOffset] & (lzLengthMask ^ 0xFF)) >> lzLengthBits) << 7);
                length = (inputBuffer[inOffset] & lzLengthMask) + (lzMinWordLength - 1);

                distance = outOffset - distance;
                for (i = 0; i < length; i++) {
                    outputBuffer[outOffset++] = outputBuffer[distance + i];
                }
            }
        }

        return outOffset;
    }
}
