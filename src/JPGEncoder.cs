/*
 * Encodes a texture as a baseline JPEG in steps spread over many calls. The constructor copies the
 * pixels and builds the scaled quantisation tables, the four Huffman code tables and the cosine
 * table. doEncoding resets the bit buffer and the DC predictors, writes the header segments and
 * sets m_nextRow to 0. Each read of isDone then runs EncodeRow, which for every 8x8 block calls
 * ReadBlock and then ProcessDU for Y, Cb and Cr, and ProcessDU writes its codes through WriteBits
 * into m_byteout. The bit buffer and the DC predictors carry over from one row to the next, so
 * rows must run in order after a single doEncoding, and GetBytes returns the file only after the
 * last row.
 */
using System;
using UnityEngine;
using TileEditor;

/// <summary>
/// Baseline JPEG encoder (8x8 DCT, quantisation tables scaled by quality, the standard Huffman
/// tables, no chroma subsampling). doEncoding writes the headers; each poll of isDone then encodes
/// one row of 8x8 blocks, so the work is spread over the frames of the coroutine that waits on it.
/// </summary>
public class JPGEncoder
{
    /// <summary>
    /// Kept in natural row-by-row order: InitQuantTables scales them by quality, and WriteDQT
    /// reorders them into zig-zag order for the file.
    /// </summary>
    static readonly int[] s_stdLuminanceQuant = {
        16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
        14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
        18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
        49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
    static readonly int[] s_stdChrominanceQuant = {
        17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
        24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
        99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
        99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };

    // Huffman tables as the JPEG standard gives them: the number of codes of each length 1..16,
    // then the symbols in code order.
    static readonly byte[] s_dcLuminanceCounts = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
    static readonly byte[] s_dcChrominanceCounts = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
    /// <summary>
    /// ComputeHuffmanTable files each code under its symbol, and ProcessDU looks a DC code up by
    /// Category(diff), so both DC tables can share this symbol list.
    /// </summary>
    static readonly byte[] s_dcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
    static readonly byte[] s_acLuminanceCounts = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
    /// <summary>
    /// ProcessDU looks AC codes up by run * 16 + category: the run of zeros in the high four bits
    /// and the value's bit count in the low four.
    /// </summary>
    static readonly byte[] s_acLuminanceValues = {
        0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
        0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
        0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
        0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
        0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
        0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
        0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
        0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
        0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
        0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
        0xf9, 0xfa };
    static readonly byte[] s_acChrominanceCounts = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
    static readonly byte[] s_acChrominanceValues = {
        0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
        0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
        0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
        0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
        0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
        0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
        0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
        0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
        0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
        0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
        0xf9, 0xfa };

    private BitmapData m_image;
    private ByteArray m_byteout = new ByteArray();
    /// <summary>
    /// Maps a natural index (row * 8 + col) to that coefficient's position in zig-zag order.
    /// </summary>
    private int[] m_zigZag = new int[64];
    private int[] m_luminanceQuant = new int[64];
    private int[] m_chrominanceQuant = new int[64];
    private float[,] m_cosines = new float[8, 8];
    /// <summary>
    /// Each table has 256 slots indexed by symbol, and slots of unlisted symbols stay default.
    /// </summary>
    private BitString[] m_dcLuminance, m_acLuminance, m_dcChrominance, m_acChrominance;

    /// <summary>
    /// The bit of m_byteNew that the next bit lands in, counting down from 7 (most significant) to
    /// 0.
    /// </summary>
    private int m_bytePos = 7;
    private int m_byteNew = 0;
    /// <summary>
    /// Stays -1 while no encoding runs, so isDone does no work before doEncoding or after the last
    /// row.
    /// </summary>
    private int m_nextRow = -1;
    /// <summary>
    /// The last block's DC value for each component; every DC is written as a difference from it.
    /// </summary>
    private int m_dcY, m_dcU, m_dcV;
    private bool m_isDone = false;

    /// <summary>
    /// Copies the texture's pixels; quality runs from 1 (smallest) to 100 (best).
    /// </summary>
    public JPGEncoder(Texture2D texture, float quality)
    {
        m_image = new BitmapData(texture);
        // The cast truncates, so 75.9 becomes 75, and 0 or below becomes 1.
        InitQuantTables(Mathf.Clamp((int)quality, 1, 100));

        m_dcLuminance = ComputeHuffmanTable(s_dcLuminanceCounts, s_dcValues);
        m_acLuminance = ComputeHuffmanTable(s_acLuminanceCounts, s_acLuminanceValues);
        m_dcChrominance = ComputeHuffmanTable(s_dcChrominanceCounts, s_dcValues);
        m_acChrominance = ComputeHuffmanTable(s_acChrominanceCounts, s_acChrominanceValues);

        // Scaling c(0) = sqrt(1/8) and 1/2 otherwise makes the 1-D transform orthonormal, so
        // applying it to both axes gives the 2-D factors 1/8, 1/(4·sqrt 2) and 1/4.
        for (int u = 0; u < 8; u++)
            for (int x = 0; x < 8; x++)
                m_cosines[u, x] = (u == 0 ? Mathf.Sqrt(0.125f) : 0.5f) * Mathf.Cos((2 * x + 1) * u * Mathf.PI / 16);
    }

    /// <summary>
    /// True once the whole image is encoded; until then each call encodes the next row of blocks.
    /// </summary>
    public bool isDone
    {
        get
        {
            // Reading isDone has a side effect: each read encodes one row of blocks, so a
            // 480-pixel-high image needs 60 reads after doEncoding, and two reads in one frame
            // encode two rows.
            if (!m_isDone && m_nextRow >= 0)
                EncodeRow();
            return m_isDone;
        }
    }

    /// <summary>
    /// Starts the encoding: writes the file's headers.
    /// </summary>
    public void doEncoding()
    {
        // The state is reset so the same encoder can encode again; with the predictors at 0 the
        // first block's DC difference is its whole value.
        m_isDone = false;
        m_byteout = new ByteArray();
        m_bytePos = 7;
        m_byteNew = 0;
        m_dcY = m_dcU = m_dcV = 0;

        WriteWord(0xFFD8); // SOI
        WriteAPP0();
        WriteDQT();
        WriteSOF0(m_image.width, m_image.height);
        WriteDHT();
        WriteSOS();
        // isDone starts encoding only once this is 0 or more.
        m_nextRow = 0;
    }

    /// <summary>
    /// The JPEG file, once isDone.
    /// </summary>
    public byte[] GetBytes()
    {
        // Null until the last row has been written.
        if (!m_isDone)
            return null;
        return m_byteout.GetAllBytes();
    }

    private void EncodeRow()
    {
        float[] y = new float[64], u = new float[64], v = new float[64];
        // Blocks go left to right, and each block's Y, Cb and Cr units are written one after the
        // other, in the component order given in SOF0 and SOS.
        for (int xpos = 0; xpos < m_image.width; xpos += 8)
        {
            ReadBlock(xpos, m_nextRow, y, u, v);
            m_dcY = ProcessDU(y, m_luminanceQuant, m_dcY, m_dcLuminance, m_acLuminance);
            m_dcU = ProcessDU(u, m_chrominanceQuant, m_dcU, m_dcChrominance, m_acChrominance);
            m_dcV = ProcessDU(v, m_chrominanceQuant, m_dcV, m_dcChrominance, m_acChrominance);
        }
        m_nextRow += 8;

        // Rows advance by 8, so a height of 20 takes rows 0, 8 and 16 before finishing.
        if (m_nextRow >= m_image.height)
        {
            // Pads the last byte with 1 bits, then EOI.
            if (m_bytePos >= 0)
                WriteBits(new BitString { len = m_bytePos + 1, val = (1 << (m_bytePos + 1)) - 1 });
            WriteWord(0xFFD9);
            m_nextRow = -1;
            m_isDone = true;
        }
    }

    /// <summary>
    /// The 8x8 block whose top-left pixel is (xpos, ypos) counted from the top of the image, as
    /// level-shifted YCbCr. The texture's rows run bottom-up, so image row ypos is texture row
    /// height - 1 - ypos; blocks past the edge repeat the edge pixels.
    /// </summary>
    private void ReadBlock(int xpos, int ypos, float[] y, float[] u, float[] v)
    {
        for (int row = 0; row < 8; row++)
        {
            for (int col = 0; col < 8; col++)
            {
                // Flips to the texture's bottom-up rows: with height 16, image row 0 reads texture
                // row 15.
                Color c = m_image.getPixelColor(xpos + col, m_image.height - 1 - (ypos + row));
                float r = c.r * 255, g = c.g * 255, b = c.b * 255;
                int i = row * 8 + col;
                // Y is shifted by 128 to centre it on 0; Cb and Cr as computed are already centred
                // on 0, so they need no shift.
                y[i] = 0.299f * r + 0.587f * g + 0.114f * b - 128;
                u[i] = -0.16874f * r - 0.33126f * g + 0.5f * b;
                v[i] = 0.5f * r - 0.41869f * g - 0.08131f * b;
            }
        }
    }

    private void InitQuantTables(int quality)
    {
        // Quality 50 gives scale 100 and leaves the standard tables as they are, 75 gives 50 and
        // halves them, 10 gives 500 and multiplies them by 5.
        int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
        for (int i = 0, row = 0, col = 0; i < 64; i++)
        {
            // Zig-zag order: up-right along even diagonals, down-left along odd ones.
            m_zigZag[row * 8 + col] = i;
            // Tracing from (0,0): i 0 goes to (0,1), i 1 to (1,0), i 2 to (2,0), i 3 to (1,1), so
            // m_zigZag[0]=0, [1]=1, [8]=2, [16]=3.
            if ((row + col) % 2 == 0)
            {
                if (col == 7) row++;
                else if (row == 0) col++;
                else { row--; col++; }
            }
            else
            {
                if (row == 7) col++;
                else if (col == 0) row++;
                else { row++; col--; }
            }
        }
        for (int i = 0; i < 64; i++)
        {
            // Rounds to the nearest integer and stays within 1..255; at quality 100 the scale is
            // 0, so every entry becomes (0 + 50) / 100 = 0 and is clamped up to 1.
            m_luminanceQuant[i] = Mathf.Clamp((s_stdLuminanceQuant[i] * scale + 50) / 100, 1, 255);
            m_chrominanceQuant[i] = Mathf.Clamp((s_stdChrominanceQuant[i] * scale + 50) / 100, 1, 255);
        }
    }

    /// <summary>
    /// Builds canonical codes: codes count up within a length, and code shifts left by one before
    /// each next length.
    /// </summary>
    private static BitString[] ComputeHuffmanTable(byte[] counts, byte[] values)
    {
        BitString[] table = new BitString[256];
        int code = 0, k = 0;
        for (int len = 1; len <= 16; len++)
        {
            // With no codes of length 1, one of length 2 and two of length 3, the symbols get 00,
            // then 010 and 011.
            for (int j = 0; j < counts[len - 1]; j++)
                table[values[k++]] = new BitString { len = len, val = code++ };
            code <<= 1;
        }
        return table;
    }

    /// <summary>
    /// Transforms, quantises and writes one block; returns its DC value for the next block's
    /// difference.
    /// </summary>
    private int ProcessDU(float[] block, int[] quant, int lastDC, BitString[] dcTable, BitString[] acTable)
    {
        // The 2-D DCT as two passes of the 1-D one: along the rows, then down the columns.
        float[] rows = new float[64];
        int[] du = new int[64];
        // First pass: a 1-D transform of each row into rows, indexed [y, u].
        for (int y = 0; y < 8; y++)
            for (int u = 0; u < 8; u++)
                for (int x = 0; x < 8; x++)
                    rows[y * 8 + u] += m_cosines[u, x] * block[y * 8 + x];
        for (int v = 0; v < 8; v++)
        {
            for (int u = 0; u < 8; u++)
            {
                float sum = 0;
                for (int y = 0; y < 8; y++)
                    sum += m_cosines[v, y] * rows[y * 8 + u];
                int i = v * 8 + u;
                // Each coefficient is divided by the matching quantiser in natural order but
                // stored at its zig-zag position, so du[0] is the DC and the AC values follow in
                // zig-zag order.
                du[m_zigZag[i]] = Mathf.RoundToInt(sum / quant[i]);
            }
        }

        int diff = du[0] - lastDC;
        // A zero difference is category 0 and has no extra bits, so only its code is written.
        if (diff == 0)
        {
            WriteBits(dcTable[0]);
        }
        else
        {
            WriteBits(dcTable[Category(diff)]);
            WriteBits(BitCode(diff));
        }

        int end = 63;
        // end becomes the last nonzero AC position, or 0 when every AC value is zero.
        while (end > 0 && du[end] == 0)
            end--;
        for (int i = 1; i <= end; i++)
        {
            int run = 0;
            // Always stops at end or earlier, because du[end] is nonzero whenever the loop body
            // runs.
            while (du[i] == 0)
            {
                run++;
                i++;
            }
            // A symbol holds at most 15 zeros, so each full 16 of a run is written as the 0xF0
            // code.
            for (; run >= 16; run -= 16)
                WriteBits(acTable[0xF0]);
            WriteBits(acTable[run * 16 + Category(du[i])]);
            WriteBits(BitCode(du[i]));
        }
        // The end-of-block code is needed only when trailing zeros were left unwritten.
        if (end != 63)
            WriteBits(acTable[0x00]);

        return du[0];
    }

    private static int Category(int value)
    {
        // Counts the bits of the absolute value: 5 (101) is category 3, and 1 or -1 is category 1.
        int abs = Math.Abs(value), bits = 0;
        while (abs > 0)
        {
            bits++;
            abs >>= 1;
        }
        return bits;
    }

    /// <summary>
    /// A value's extra bits: itself when positive, its one's complement in its category's bits
    /// when negative.
    /// </summary>
    private static BitString BitCode(int value)
    {
        int len = Category(value);
        // For -5 the category is 3 and val = -5 + 8 - 1 = 2, bits 010, the complement of 101.
        return new BitString { len = len, val = value > 0 ? value : value + (1 << len) - 1 };
    }

    private void WriteBits(BitString bs)
    {
        // Writes the most significant bit first, filling m_byteNew from bit 7 downward.
        for (int bit = bs.len - 1; bit >= 0; bit--)
        {
            if ((bs.val & (1 << bit)) != 0)
                m_byteNew |= 1 << m_bytePos;
            m_bytePos--;
            if (m_bytePos < 0)
            {
                // A 0xFF in the entropy-coded data is followed by a stuffed zero byte.
                WriteByte(m_byteNew);
                if (m_byteNew == 0xFF)
                    WriteByte(0);
                m_bytePos = 7;
                m_byteNew = 0;
            }
        }
    }

    private void WriteByte(int value)
    {
        m_byteout.writeByte((byte)value);
    }

    private void WriteWord(int value)
    {
        WriteByte(value >> 8);
        WriteByte(value & 0xFF);
    }

    private void WriteAPP0()
    {
        WriteWord(0xFFE0);
        // 16 counts this length word, the 8 bytes below and three more words.
        WriteWord(16);
        foreach (byte b in new byte[] { 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0 }) // "JFIF", version 1.1, no units
            WriteByte(b);
        WriteWord(1);
        WriteWord(1);
        WriteWord(0); // no thumbnail
    }

    private void WriteDQT()
    {
        WriteWord(0xFFDB);
        // 132 = the length word plus two tables of 1 id byte and 64 entries each.
        WriteWord(132);
        int[] table = new int[64];
        for (int t = 0; t < 2; t++)
        {
            // 0 in the high four bits marks 8-bit entries, and the low four give table id t.
            WriteByte(t);
            int[] quant = t == 0 ? m_luminanceQuant : m_chrominanceQuant;
            for (int i = 0; i < 64; i++)
                table[m_zigZag[i]] = quant[i];
            foreach (int q in table)
                WriteByte(q);
        }
    }

    private void WriteSOF0(int width, int height)
    {
        WriteWord(0xFFC0);
        // 17 = length word, precision byte, height and width words, component count, and 3 bytes
        // for each of three components.
        WriteWord(17);
        WriteByte(8);
        WriteWord(height);
        WriteWord(width);
        WriteByte(3);
        for (int id = 1; id <= 3; id++)
        {
            WriteByte(id);
            WriteByte(0x11); // no subsampling
            // Quantisation table 0 for Y and table 1 for Cb and Cr, the ids WriteDQT gave them.
            WriteByte(id == 1 ? 0 : 1);
        }
    }

    private void WriteDHT()
    {
        WriteWord(0xFFC4);
        // The length word, then for each of the four tables a class/id byte plus 16 counts, plus
        // every symbol list, the DC list counted twice since both DC tables write it.
        WriteWord(2 + 4 * 17 + 2 * s_dcValues.Length + s_acLuminanceValues.Length + s_acChrominanceValues.Length);
        WriteHuffmanTable(0x00, s_dcLuminanceCounts, s_dcValues);
        WriteHuffmanTable(0x10, s_acLuminanceCounts, s_acLuminanceValues);
        WriteHuffmanTable(0x01, s_dcChrominanceCounts, s_dcValues);
        WriteHuffmanTable(0x11, s_acChrominanceCounts, s_acChrominanceValues);
    }

    private void WriteHuffmanTable(int classAndId, byte[] counts, byte[] values)
    {
        // The high four bits are 0 for DC and 1 for AC, and the low four give the table id that
        // WriteSOS selects.
        WriteByte(classAndId);
        foreach (byte b in counts)
            WriteByte(b);
        foreach (byte b in values)
            WriteByte(b);
    }

    private void WriteSOS()
    {
        WriteWord(0xFFDA);
        // 12 = length word, component count, 2 bytes for each of three components, and the 3
        // closing bytes.
        WriteWord(12);
        WriteByte(3);
        for (int id = 1; id <= 3; id++)
        {
            WriteByte(id);
            // Y uses DC and AC tables 0; Cb and Cr use tables 1, as WriteDHT numbered them.
            WriteByte(id == 1 ? 0x00 : 0x11);
        }
        WriteByte(0);  // spectral selection start
        WriteByte(63); // spectral selection end
        WriteByte(0);  // successive approximation
    }
}
