/*
 * Computes a 16-byte MD5-style digest incrementally. Bytes are buffered four at a time in m_data,
 * packed little-endian into 32-bit words in m_workspace, and every 16 words (one 64-byte block)
 * are folded into the four state words m_h0..m_h3 by Transform. GetDigest pads the message,
 * appends its bit length, runs the last Transform, writes the state out little-endian and then
 * calls Initialize, so one instance can hash several messages in turn. The constructor must run
 * before any Write, because it allocates the byte buffer and sets the starting state.
 */
using System;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    /// <summary>
    /// MD5 message digest.
    /// </summary>
    internal sealed class MD5Digest
    {
        // Private Variables
        private byte[] m_data;
        /// <summary>
        /// Number of bytes currently held in m_data; it stays between 0 and 3 between calls,
        /// because reaching 4 flushes the buffer.
        /// </summary>
        private int m_datalen;
        /// <summary>
        /// Total message bytes written so far; FinalizeHash multiplies it by 8 to get the bit
        /// length it appends.
        /// </summary>
        private long m_bytelen;
        private const int DigestLength = 16;
        /// <summary>
        /// Per-step left-rotation amounts: S1x for the F steps, S2x for G, S3x for H and S4x for I,
        /// each cycling through four values.
        /// </summary>
        static private readonly int S11 = 7;
        static private readonly int S12 = 12;
        static private readonly int S13 = 17;
        static private readonly int S14 = 22;
        static private readonly int S21 = 5;
        static private readonly int S22 = 9;
        static private readonly int S23 = 14;
        static private readonly int S24 = 20;
        static private readonly int S31 = 4;
        static private readonly int S32 = 11;
        static private readonly int S33 = 16;
        static private readonly int S34 = 23;
        static private readonly int S41 = 6;
        static private readonly int S42 = 10;
        static private readonly int S43 = 15;
        static private readonly int S44 = 21;
        /// <summary>
        /// One 64-byte block as sixteen 32-bit words; Transform reads it and then clears it to
        /// zero.
        /// </summary>
        private int[] m_workspace = new int[16];
        /// <summary>
        /// m_h0..m_h3 are the chaining state that each Transform adds into and that GetDigest
        /// emits.
        /// </summary>
        private int m_h0;
        private int m_h1;
        private int m_h2;
        private int m_h3;
        /// <summary>
        /// Count of filled words in m_workspace; reaching 16 triggers Transform, which resets it to
        /// 0.
        /// </summary>
        private int m_workspaceLen;

        // Public Functions
        internal MD5Digest()
        {
            // Four bytes make one workspace word, so partial words wait in this buffer.
            this.m_data = new byte[4];
            Initialize();
        }

        internal void Write(byte inData)
        {
            // Appends a single byte and counts it toward the length; a full four-byte buffer is
            // packed into the workspace immediately.
            this.m_data[this.m_datalen++] = inData;
            if (this.m_datalen == this.m_data.Length)
            {
                ConvertToWorkspace(this.m_data, 0);
                this.m_datalen = 0;
            }
            this.m_bytelen++;
        }

        internal void Write(byte[] inData, int inx, int len)
        {
            // First tops up any partial word byte by byte, so the bulk loop below always starts on
            // a word boundary. Example: 6 bytes with m_datalen 0 skip this loop, pack one word
            // straight from inData (m_bytelen 4), then buffer the last 2 bytes (m_datalen 2,
            // m_bytelen 6).
            while ((this.m_datalen != 0) && (len > 0))
            {
                Write(inData[inx]);
                inx++;
                len--;
            }
            // The strict > leaves exactly 4 trailing bytes to the byte loop, which flushes them as
            // a word all the same.
            while (len > this.m_data.Length)
            {
                ConvertToWorkspace(inData, inx);
                inx += this.m_data.Length;
                len -= this.m_data.Length;
                // The bulk path bypasses Write(byte), so it has to count the bytes itself.
                this.m_bytelen += this.m_data.Length;
            }
            while (len > 0)
            {
                Write(inData[inx]);
                inx++;
                len--;
            }
        }

        internal void FinalizeHash()
        {
            // The length is captured before padding, because the padding writes below also
            // increment m_bytelen.
            long bits = this.m_bytelen << 3;

            // add padding up to a whole word
            Write(128);
            // Zero bytes finish the current word. Example: for 6 bytes, 0x80 brings m_datalen to 3
            // and a single 0 flushes the word.
            while (m_datalen != 0)
                Write(0);

            // add the 64-bit message length in bits
            WriteLength(bits);

            // The length words sit in slots 14 and 15, so this Transform processes the final
            // block.
            Transform();
        }

        /*------------------------------------------------------------------------
                ConvertToWorkspace(byte[], int)

                Converts four bytes of the array, least significant first,
                to a 32 bit word of the workspace.
            ------------------------------------------------------------------------*/

        internal void ConvertToWorkspace(byte[] input, int start)
        {
            // Packs four bytes least significant first; & 0xFF keeps a byte's value from
            // sign-extending.
            this.m_workspace[this.m_workspaceLen++] = ((((input[start + 0] & 0xFF) | ((input[start + 1] & 0xFF) << 8))
                | ((input[start + 2] & 0xFF) << 16) | (input[start + 3] & 0xFF) << 24));
            if (this.m_workspaceLen == 16)
            {
                Transform();
            }
        }

        internal void WriteLength(long bitlen)
        {

            // Splits the 64-bit bit count into low and high words, stored low first.
            int lenLo = (int)(bitlen & 0xFFFFFFFFL);
            int lenHi = (int)(bitlen >> 32);

            // Two free slots are needed for the length. If padding filled slot 15, the block is
            // processed now and the length goes into a fresh, zeroed workspace. Slots left
            // unfilled between the padding and slot 14 stay zero because Transform and Initialize
            // clear them.
            if (this.m_workspaceLen > 14)
            {
                // Create one last transform!
                Transform();
            }

            this.m_workspace[14] = lenLo;
            this.m_workspace[15] = lenHi;
        }

        /*------------------------------------------------------------------------
                UnpackWord(int, byte[], int)

                Writes a 32 bit word into the byte array,
                least significant byte first.
            ------------------------------------------------------------------------*/

        private void UnpackWord(int value, byte[] array, int valuePos)
        {
            // (byte) keeps the low 8 bits; the uint casts make the shifts logical, so a negative
            // state word still yields its correct high bytes.
            array[valuePos] = (byte)value;
            array[valuePos + 1] = (byte)(((uint)value) >> 8);
            array[valuePos + 2] = (byte)(((uint)value) >> 16);
            array[valuePos + 3] = (byte)(((uint)value) >> 24);
        }

        /// <summary>
        /// dest needs 16 bytes from pos. The call ends the current message: afterward the object is
        /// reset, and the return value is always 16.
        /// </summary>
        internal int GetDigest(byte[] dest, int pos)
        {
            FinalizeHash();

            UnpackWord(this.m_h0, dest, pos);
            UnpackWord(this.m_h1, dest, pos + 4);
            UnpackWord(this.m_h2, dest, pos + 8);
            UnpackWord(this.m_h3, dest, pos + 12);
            // Resetting here lets the next Write start a new message without creating another
            // instance.
            Initialize();

            return (DigestLength);
        }
        /*------------------------------------------------------------------------
                Initialize()

                This function initializes all variables associated with the
                hashing mechanism.
            ------------------------------------------------------------------------*/
        internal void Initialize()
        {
            // Clear Length
            this.m_bytelen = 0;
            this.m_datalen = 0;
            // Clears leftover bytes of an unfinished word, so a reset in mid-stream starts clean.
            Array.Clear(this.m_data, 0, m_data.Length);


            // Initialize the Hash Values A->D
            this.m_h0 = 0x67452301;
            // unchecked lets hex literals above int.MaxValue be stored as their 32-bit patterns in
            // a signed int.
            this.m_h1 = unchecked((int)0xefcdab89);
            this.m_h2 = unchecked((int)0x98badcfe);
            this.m_h3 = unchecked((int)0x10325476);

            // Clear Work Buffer
            this.m_workspaceLen = 0;
            for (int i = 0; i != m_workspace.Length; i++)
                m_workspace[i] = 0;
        }

        /*------------------------------------------------------------------------
                RotateLeft(int, int)

                This function performs a left rotation of 32 bit integers.
            ------------------------------------------------------------------------*/
        private int RotateLeft(int value, int bits)
        {
            // Cast to uint so the right shift brings in zeros rather than copies of the sign bit.
            // Example: 0x80000001 rotated by 1 gives 0x00000003. Every shift constant here is
            // between 4 and 23.
            return value << bits | (int)((uint)value >> (32 - bits));
        }

        /// <summary>
        /// Bitwise select: takes a bit from b where a is 1, and from c where a is 0.
        /// </summary>
        private int F(int a, int b, int c)
        {
            return (a & b) | ((~a) & c);
        }

        /// <summary>
        /// Bitwise select driven by c: takes a bit from a where c is 1, and from b where c is 0.
        /// </summary>
        private int G(int a, int b, int c)
        {
            return (a & c) | (b & ~c);
        }

        /// <summary>
        /// Parity of the three inputs, bit by bit.
        /// </summary>
        private int H(int a, int b, int c)
        {
            return (a ^ b ^ c);
        }

        private int I(int a, int b, int c)
        {
            // Mixing function for the last 16 steps; ~c makes it differ from a plain OR.
            return b ^ (a | (~c));
        }

        /// <summary>
        /// Folds the sixteen workspace words into the state. It is called when the workspace fills,
        /// when the length will not fit, and once more at finalization.
        /// </summary>
        internal void Transform()
        {

            // Working copies rotate roles each step (v, y, x, w), so each step updates one
            // variable from the other three.
            int v = this.m_h0;
            int w = this.m_h1;
            int x = this.m_h2;
            int y = this.m_h3;

            // Each step adds a function value, one message word and a fixed constant, rotates the
            // sum, then adds the next variable. All int arithmetic wraps modulo 2^32 unless the
            // build enables overflow checking.
            v = RotateLeft(v + F(w, x, y) + this.m_workspace[0] + -680876936, S11) + w;
            y = RotateLeft(y + F(v, w, x) + this.m_workspace[1] + -389564586, S12) + v;
            x = RotateLeft(x + F(y, v, w) + this.m_workspace[2] + 606105819, S13) + y;
            w = RotateLeft(w + F(x, y, v) + this.m_workspace[3] + -1044525330, S14) + x;
            v = RotateLeft(v + F(w, x, y) + this.m_workspace[4] + -176418897, S11) + w;
            y = RotateLeft(y + F(v, w, x) + this.m_workspace[5] + 1200080426, S12) + v;
            x = RotateLeft(x + F(y, v, w) + this.m_workspace[6] + -1473231341, S13) + y;
            w = RotateLeft(w + F(x, y, v) + this.m_workspace[7] + -45705983, S14) + x;
            v = RotateLeft(v + F(w, x, y) + this.m_workspace[8] + 1770035416, S11) + w;
            y = RotateLeft(y + F(v, w, x) + this.m_workspace[9] + -1958414417, S12) + v;
            x = RotateLeft(x + F(y, v, w) + this.m_workspace[10] + -42063, S13) + y;
            w = RotateLeft(w + F(x, y, v) + this.m_workspace[11] + -1990404162, S14) + x;
            v = RotateLeft(v + F(w, x, y) + this.m_workspace[12] + 1804603682, S11) + w;
            y = RotateLeft(y + F(v, w, x) + this.m_workspace[13] + -40341101, S12) + v;
            x = RotateLeft(x + F(y, v, w) + this.m_workspace[14] + -1502002290, S13) + y;
            w = RotateLeft(w + F(x, y, v) + this.m_workspace[15] + 1236535329, S14) + x;

            // In the second 16 steps, G takes message words in a different order, stepping by 5
            // indices modulo 16.
            v = RotateLeft(v + G(w, x, y) + this.m_workspace[1] + -165796510, S21) + w;
            y = RotateLeft(y + G(v, w, x) + this.m_workspace[6] + -1069501632, S22) + v;
            x = RotateLeft(x + G(y, v, w) + this.m_workspace[11] + 643717713, S23) + y;
            w = RotateLeft(w + G(x, y, v) + this.m_workspace[0] + -373897302, S24) + x;
            v = RotateLeft(v + G(w, x, y) + this.m_workspace[5] + -701558691, S21) + w;
            y = RotateLeft(y + G(v, w, x) + this.m_workspace[10] + 38016083, S22) + v;
            x = RotateLeft(x + G(y, v, w) + this.m_workspace[15] + -660478335, S23) + y;
            w = RotateLeft(w + G(x, y, v) + this.m_workspace[4] + -405537848, S24) + x;
            v = RotateLeft(v + G(w, x, y) + this.m_workspace[9] + 568446438, S21) + w;
            y = RotateLeft(y + G(v, w, x) + this.m_workspace[14] + -1019803690, S22) + v;
            x = RotateLeft(x + G(y, v, w) + this.m_workspace[3] + -187363961, S23) + y;
            w = RotateLeft(w + G(x, y, v) + this.m_workspace[8] + 1163531501, S24) + x;
            v = RotateLeft(v + G(w, x, y) + this.m_workspace[13] + -1444681467, S21) + w;
            y = RotateLeft(y + G(v, w, x) + this.m_workspace[2] + -51403784, S22) + v;
            x = RotateLeft(x + G(y, v, w) + this.m_workspace[7] + 1735328473, S23) + y;
            w = RotateLeft(w + G(x, y, v) + this.m_workspace[12] + -1926607734, S24) + x;

            // In the third 16 steps, H takes message words stepping by 3 modulo 16, starting at 5.
            v = RotateLeft(v + H(w, x, y) + this.m_workspace[5] + -378558, S31) + w;
            y = RotateLeft(y + H(v, w, x) + this.m_workspace[8] + -2022574463, S32) + v;
            x = RotateLeft(x + H(y, v, w) + this.m_workspace[11] + 1839030562, S33) + y;
            w = RotateLeft(w + H(x, y, v) + this.m_workspace[14] + -35309556, S34) + x;
            v = RotateLeft(v + H(w, x, y) + this.m_workspace[1] + -1530992060, S31) + w;
            y = RotateLeft(y + H(v, w, x) + this.m_workspace[4] + 1272893353, S32) + v;
            x = RotateLeft(x + H(y, v, w) + this.m_workspace[7] + -155497632, S33) + y;
            w = RotateLeft(w + H(x, y, v) + this.m_workspace[10] + -1094730640, S34) + x;
            v = RotateLeft(v + H(w, x, y) + this.m_workspace[13] + 681279174, S31) + w;
            y = RotateLeft(y + H(v, w, x) + this.m_workspace[0] + -358537222, S32) + v;
            x = RotateLeft(x + H(y, v, w) + this.m_workspace[3] + -722521979, S33) + y;
            w = RotateLeft(w + H(x, y, v) + this.m_workspace[6] + 76029189, S34) + x;
            v = RotateLeft(v + H(w, x, y) + this.m_workspace[9] + -640364487, S31) + w;
            y = RotateLeft(y + H(v, w, x) + this.m_workspace[12] + -421815835, S32) + v;
            x = RotateLeft(x + H(y, v, w) + this.m_workspace[15] + 530742520, S33) + y;
            w = RotateLeft(w + H(x, y, v) + this.m_workspace[2] + -995338651, S34) + x;

            v = RotateLeft(v + I(w, x, y) + this.m_workspace[0] + -198630844, S41) + w;
            y = RotateLeft(y + I(v, w, x) + this.m_workspace[7] + 1126891415, S42) + v;
            x = RotateLeft(x + I(y, v, w) + this.m_workspace[14] + -1416354905, S43) + y;
            w = RotateLeft(w + I(x, y, v) + this.m_workspace[5] + -57434055, S44) + x;
            v = RotateLeft(v + I(w, x, y) + this.m_workspace[12] + 1700485571, S41) + w;
            y = RotateLeft(y + I(v, w, x) + this.m_workspace[3] + -1894986606, S42) + v;
            x = RotateLeft(x + I(y, v, w) + this.m_workspace[10] + -1051523, S43) + y;
            w = RotateLeft(w + I(x, y, v) + this.m_workspace[1] + -2054922799, S44) + x;
            v = RotateLeft(v + I(w, x, y) + this.m_workspace[8] + 1873313359, S41) + w;
            y = RotateLeft(y + I(v, w, x) + this.m_workspace[15] + -30611744, S42) + v;
            x = RotateLeft(x + I(y, v, w) + this.m_workspace[6] + -1560198380, S43) + y;
            w = RotateLeft(w + I(x, y, v) + this.m_workspace[13] + 1309151649, S44) + x;
            v = RotateLeft(v + I(w, x, y) + this.m_workspace[4] + -145523070, S41) + w;
            y = RotateLeft(y + I(v, w, x) + this.m_workspace[11] + -1120210379, S42) + v;
            x = RotateLeft(x + I(y, v, w) + this.m_workspace[2] + 718787259, S43) + y;
            w = RotateLeft(w + I(x, y, v) + this.m_workspace[9] + -343485551, S44) + x;

            // The results are added into the previous state rather than replacing it, which chains
            // each block to the blocks before it.
            this.m_h0 += v;
            this.m_h1 += w;
            this.m_h2 += x;
            this.m_h3 += y;
            // Zeroing the workspace lets WriteLength and later blocks rely on unfilled slots being
            // 0.
            this.m_workspaceLen = 0;
            for (int i = 0; i != m_workspace.Length; i++)
                m_workspace[i] = 0;
        }


    }
}
