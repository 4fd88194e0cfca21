/*
 * Offers two ciphers. Encriptar128 and Desencriptar128 run a 16-bit keystream over text, keyed by
 * a fixed string held in the 16-slot cle table, and encode each output byte as two letters 'a' to
 * 'p'. Both reset the working fields at their start, and both feed each plaintext character back
 * into the key, so the key changes the same way on both sides. EncryptOrDecryptFile256 encrypts or
 * decrypts a whole file with Rijndael, using a key taken from a SHA-512 digest of a password and
 * an IV from a fixed string, then deletes the file it read.
 */
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Security.Cryptography;

namespace DRAVIRIO.Tickets.API.Helpers
{
    public class VALDELIODecript2Helper
    {
        public enum CryptoAction
        {
            ActionEncrypt = 1,
            ActionDecrypt = 2
        }

        /// <summary>
        /// Eight 16-bit words built from key pairs in slots 0 to 7, then updated by code().
        /// </summary>
        private long[] x1a0 = new long[10];
        private long x1a2;
        private long inter;
        private long res;
        private long ax;
        private long bx;
        private long cx;
        private long dx;
        private long si;
        private long tmp;
        /// <summary>
        /// Key characters in slots 1 to 16; slot 0 is unused, and keys shorter than 16 leave the
        /// rest as 0.
        /// </summary>
        private long[] cle = new long[18];
        private long i;
        private byte c;
        private FileStream fsInput;
        private FileStream fsOutput;

        /// <summary>
        /// Chains the eight key pairs into x1a0 by XOR, calls code() after each, and XORs the eight
        /// results into inter; i is reset because code() advances it to 8.
        /// </summary>
        private void Assemble()
        {
            x1a0[0] = ((cle[1] * 256) + cle[2]) % 65536;
            code();
            inter = res;
            x1a0[1] = x1a0[0] ^ ((cle[3] * 256) + cle[4]);
            code();
            inter ^= res;
            x1a0[2] = x1a0[1] ^ ((cle[5] * 256) + cle[6]);
            code();
            inter ^= res;
            x1a0[3] = x1a0[2] ^ ((cle[7] * 256) + cle[8]);
            code();
            inter ^= res;
            x1a0[4] = x1a0[3] ^ ((cle[9] * 256) + cle[10]);
            code();
            inter ^= res;
            x1a0[5] = x1a0[4] ^ ((cle[11] * 256) + cle[12]);
            code();
            inter ^= res;
            x1a0[6] = x1a0[5] ^ ((cle[13] * 256) + cle[14]);
            code();
            inter ^= res;
            x1a0[7] = x1a0[6] ^ ((cle[15] * 256) + cle[16]);
            code();
            inter ^= res;
            i = 0;
        }
        /// <summary>
        /// All products are reduced mod 65536, but the final increment can make ax equal 65536, so
        /// res and inter may carry bit 16, which the callers strip with the &gt; 65535 check.
        /// </summary>
        private void code()
        {
            dx = (x1a2 + i) % 65536;
            ax = x1a0[i];
            cx = 346;
            bx = 20021;
            tmp = ax;
            ax = si;
            si = tmp;
            tmp = ax;
            ax = dx;
            dx = tmp;
            if (ax != 0)
            {
                ax = (ax * bx) % 65536;
            }
            tmp = ax;
            ax = cx;
            cx = tmp;
            if (ax != 0)
            {
                ax = (ax * si) % 65536;
                cx = (ax + cx) % 65536;
            }
            tmp = ax;
            ax = si;
            si = tmp;
            ax = (ax * bx) % 65536;
            dx = (cx + dx) % 65536;
            ax++;
            x1a2 = dx;
            x1a0[i] = ax;
            res = ax ^ dx;
            i++;
        }

        /// <summary>
        /// Each input character gives two output letters, so the output is twice the input length;
        /// empty input returns null because the loop never runs.
        /// </summary>
        public string Encriptar128(string Contenido)
        {
            string Encriptar128 = null;
            Encriptar128 = null;
            string Cifrar = "CIPHER_KEY_HERE"; //cle
            int I;
            string s;
            int ts;
            double x, a;
            int J;
            double c1, c2;
            si = 0;
            x1a2 = 0;
            i = 0;
            for (I = 1; I <= 16; I++)
                cle[I] = 0;
            s = Cifrar;
            ts = Strings.Len(s);
            for (I = 1; I <= ts; I++)
                cle[I] = Strings.Asc(Strings.Mid(s, I, 1));
            s = Contenido;
            ts = Strings.Len(s);
            for (I = 1; I <= ts; I++)
            {
                c = (byte)Strings.Asc(Strings.Mid(s, I, 1));
                Assemble();
                if (inter > 65535)
                    inter = inter - 65536L;
                // inter / 256 * 256 is inter again in double arithmetic, so x is the high byte and
                // a the low byte of the 16-bit value.
                x = (((double)inter / 256 * 256) - inter % 256) / 256;
                a = inter % 256;
                // The key is mixed with the plaintext character before it is encrypted, matching
                // Desencriptar128, which mixes after decrypting.
                for (J = 1; J <= 16; J++)
                    cle[J] = cle[J] ^ c;
                c = (byte)((byte)c ^ ((byte)(System.Math.Round(x, 0)) ^ (byte)(System.Math.Round(a, 0))));
                // Splits the byte into nibbles written as 'a' plus the nibble: 60 gives c1 = 3 and
                // c2 = 12, output "dm".
                c1 = (((double)c / 16 * 16) - c % 16) / 16;
                c2 = c % 16;
                Encriptar128 = Encriptar128 + Strings.Chr((int)(System.Math.Round(97 + c1, 0))!);
                Encriptar128 = Encriptar128 + Strings.Chr((int)(System.Math.Round(97 + c2, 0))!);
            }
            return Encriptar128;
        }

        public string Desencriptar128(string Contenido)
        {
            string Desencriptar128 = null;
            Desencriptar128 = null;
            string Cifrar = "CIPHER_KEY_HERE"; //cle
            int I;
            string s;
            int ts;
            double r, x, a;
            int J;
            double c1, c2;
            si = 0;
            x1a2 = 0;
            i = 0;
            for (I = 1; I <= 16; I++)
                cle[I] = 0;
            s = Cifrar;
            ts = Strings.Len(s);
            for (I = 1; I <= ts; I++)
                cle[I] = Strings.Asc(Strings.Mid(s, I, 1));
            s = Contenido;
            ts = Strings.Len(s);
            for (I = 1; I <= ts; I++)
            {
                // Rebuilds the byte from a letter pair: "dm" gives 3 * 16 + 12 = 60.
                c1 = Strings.Asc(Strings.Mid(s, I, 1));
                if (c1 - 97 >= 0)
                {
                    c1 = c1 - 97;
                    if (c1 >= 0 & c1 <= 15)
                    {
                        c1 = c1 * 16;
                    }
                }
                // Moves the loop index onto the second letter; on an odd-length input the last
                // letter serves as both halves.
                if (I != ts)
                {
                    I = I + 1;
                }
                c2 = Strings.Asc(Strings.Mid(s, I, 1));
                if (c2 - 97 >= 0)
                {
                    c2 = c2 - 97;
                    // c is replaced only when the second letter is 'a' to 'p'; otherwise it keeps
                    // the previous byte.
                    if (c2 >= 0 & c2 <= 15)
                    {
                        c = (byte)System.Math.Round(c1 + c2);
                    }
                }
                Assemble();
                if (inter > 65535)
                    inter = inter - 65536L;
                x = (((double)inter / 256 * 256) - inter % 256) / 256;
                a = inter % 256;
                c = (byte)((byte)c ^ ((byte)(System.Math.Round(x, 0)) ^ (byte)(System.Math.Round(a, 0))));
                // Mixed after decryption, so the key evolves exactly as it did during encryption.
                for (J = 1; J <= 16; J++)
                    cle[J] = cle[J] ^ c;
                Desencriptar128 = Desencriptar128 + Strings.Chr((int)c);
            }
            return Desencriptar128;
        }

        private byte[] CreateKey(string strPassword)
        {
            // Each char is cast to byte, keeping only its low 8 bits.
            char[] key = strPassword.ToCharArray();
            int ub = key.GetUpperBound(0);
            byte[] bytKey = new byte[ub + 1];

            for (int i = 0; i <= key.GetUpperBound(0); i++)
            {
                bytKey[i] = (byte)key[i];
            }

            SHA512 sha512 = new SHA512Managed();
            byte[] hash = sha512.ComputeHash(bytKey);
            // The first 32 bytes of the 64-byte SHA-512 digest form a 256-bit key.
            byte[] finalKey = new byte[32];
            for (int i = 0; i < 32; i++)
            {
                finalKey[i] = hash[i];
            }

            return finalKey;
        }
        private byte[] CreateIV(string strPassword)
        {
            char[] key = strPassword.ToCharArray();
            int ub = key.GetUpperBound(0);
            byte[] bytKey = new byte[ub + 1];

            for (int i = 0; i <= key.GetUpperBound(0); i++)
            {
                bytKey[i] = (byte)key[i];
            }

            SHA512Managed sha512 = new SHA512Managed();
            byte[] hash = sha512.ComputeHash(bytKey);
            byte[] finalIV = new byte[16];
            // Bytes 32 to 47 of the digest form the 16-byte IV, disjoint from the bytes CreateKey
            // would take from the same string.
            for (int i = 32; i < 48; i++)
            {
                finalIV[i - 32] = hash[i];
            }

            return finalIV;
        }

        public bool EncryptOrDecryptFile256(string strInputFile, string strOutputFile, string strPassword, CryptoAction Direction)
        {
            byte[] Key;

            // Armo la llave
            if (string.IsNullOrWhiteSpace(strPassword))
            {
                // A blank or whitespace password falls back to a fixed key string.
                Key = CreateKey("FILE_KEY_PLACEHOLDER");
            }
            else
            {
                Key = CreateKey(strPassword);
            }

            // The IV never varies, so the same password and file content always produce the same
            // ciphertext.
            byte[] IV = CreateIV("IV_PLACEHOLDER");

            string strInputFile2;
            string strInputFile3;

            // Callers pass the same pair in both directions: plain file first, encrypted file
            // second; decryption swaps them so it reads the second and writes the first.
            if (Direction == CryptoAction.ActionDecrypt)
            {
                string temp;
                //Swaps strings via temp variable
                temp = strInputFile;
                strInputFile = strOutputFile;
                strOutputFile = temp;
            }

            // Both copies hold the path actually read from, which is deleted after success.
            strInputFile2 = strInputFile;
            strInputFile3 = strInputFile;

            //Attempts to encrypt or decrypt file, returns True or False.
            try
            {
                using (fsInput = new FileStream(strInputFile, FileMode.Open, FileAccess.Read))
                {
                    using (fsOutput = new FileStream(strOutputFile, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        //Sets length of outstream to 0 incase file already exists
                        //and has extra data at the end
                        fsOutput.SetLength(0);

                        //buffer used to transform the files in chunks
                        byte[] buffer = new byte[4096];

                        //holds a count of the number of bytes read and written
                        long BytesProcessed = 0;

                        //total length of input file and get value.
                        long FileLength = fsInput.Length;

                        //holds the count of the bytes read by the csread method of CryptoStream
                        int bytesRead = 0;


                        CryptoStream cs = null;

                        //Scopes our Transform
                        using (RijndaelManaged RMCrypto = new RijndaelManaged())
                        {
                            //Encrypt or decrypt based on our value
                            switch (Direction)
                            {
                                case CryptoAction.ActionEncrypt:
                                    //encrypts the output file,sets the outpt file and mode write
                                    //creates an encrptor
                                    cs = new CryptoStream(fsOutput, RMCrypto.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
                                    break;
                                case CryptoAction.ActionDecrypt:
                                    cs = new CryptoStream(fsOutput, RMCrypto.CreateDecryptor(Key, IV), CryptoStreamMode.Write);
                                    break;
                            }

                            //used to write encrpteed stream data
                            while (BytesProcessed < FileLength)
                            {
                                //read input data, encrypt to outstream
                                bytesRead = fsInput.Read(buffer, 0, 4096);

                                //reads blocks of data ,encrypr, to outstream
                                cs.Write(buffer, 0, bytesRead);

                                //set the count
                                BytesProcessed = BytesProcessed + bytesRead;
                            }
                            // Close flushes the final padded block; a wrong key on decryption
                            // usually throws here on bad padding and takes the catch path.
                            cs.Close();
                        }
                        //cleanup
                        fsInput.Close();
                        fsOutput.Close();

                        if (Direction == CryptoAction.ActionEncrypt)
                        {
                            FileInfo FI = new FileInfo(strInputFile2);
                            FI.Delete();
                        }

                        if (Direction == CryptoAction.ActionDecrypt)
                        {
                            FileInfo FI = new FileInfo(strInputFile3);
                            FI.Delete();
                        }

                        return true;
                    }
                }
            }
            catch
            {
                //closes input and output files incase the failure left them open
                fsInput?.Close();
                // Whatever was written is deleted in either direction, and false is returned
                // without rethrowing.
                fsOutput?.Close();

                //delete the destintation file
                if (Direction == CryptoAction.ActionDecrypt)
                {
                    FileInfo FI = new FileInfo(strOutputFile);
                    FI.Delete();
                }
                else
                {
                    FileInfo FI = new FileInfo(strOutputFile);
                    FI.Delete();
                }

                return false;
            }
        }
    }
}
