/*
 * Computes and checks control checksums for text batch files, in variants chosen by a type code.
 * Types 10, 20 and 100 checksum the lines before a marker line with a character sum and a
 * table-driven CRC. Type 40 takes a 16-bit byte sum over the whole file. VypocetCrc computes the
 * values, formats them into a control line with NaformatujCrc and can append that line to the
 * file. KontrolaCrc recomputes the values and compares them with the marker line found in the
 * file. Results are integer codes: 1 for success, 0 for a mismatch, and negative values for
 * failures.
 */
using System;
using System.Linq;
using System.IO;
using Telvovio.General;
using Telvovio.General.ApplicationServer;

namespace Telvovio.Int.Server
{
    /// <remarks>Pomocna trida Systemu</remarks>
    public class GIntDnpCrc : GAppLogic
    {
        /// <summary>
        /// Bit flags in parametry: 1 selects the CSV layout, 2 appends the computed line to the
        /// file, and 4 right-aligns the fixed-width values.
        /// </summary>
        private const int crcParCsv = 1;
        private const int crcParZapisDoSouboru = 2;
        private const int crcParZarovnatVpravo = 4;
        /// <summary>
        /// Type codes accepted by VratCrcId; any other value makes the public methods return -5.
        /// </summary>
        private const int crcTypIntCrc = 10;
        private const int crcTypIntLks = 20;
        private const int crcTypIntUcr = 40;
        private const int crcTypAdp = 100;
        /// <summary>
        /// Marker prefixes. A line starting with one of these ends the checksummed content and
        /// holds the stored control values.
        /// </summary>
        private const string crcTypIntCrcId = "CRC/@";
        private const string crcTypIntLksId = "LKS/@";
        private const string crcTypIntSegCsv = "{0}{1}{2}{3}{4}{5}";
        private const string crcTypIntSegPev11 = "{0}{1}{2}";
        private const string crcTypIntSegUcr = "{0}";
        private const string crcTypAdpId = "#CRC:";
        private const string crcTypAdpSeg = "{0}{1}{2}{3}";
        /// <summary>
        /// Read buffer size for the UCR byte sum. It affects only how many bytes each Read returns,
        /// not the result.
        /// </summary>
        private const int crcBufferUcrLength = 16384;
        private const int LF = 10;

        /// <summary>
        /// Returns -5 for an unknown type, -1 if the file cannot be opened, -2 on a read failure,
        /// -4 if the append fails, and 1 on success. crcDavka is already filled when the append
        /// fails.
        /// </summary>
        public static int VypocetCrc(int typ, int oddelovac, int parametry, string soubor, out string crcDavka)
        {
            crcDavka = "";
            int vysledek = 0;
            int radekCRC;
            string davCRC;
            string crcId;
            uint vypocitaneCrc;
            uint vypocitaneCrc2;

            try
            {
                crcId = VratCrcId(typ); //ocekavane CRC, podle hlavicky bloku XML
            }
            catch
            {
                return -5;
            }
            // UCR sums the raw bytes of the whole file. The other types stop at the marker line,
            // whose number and text are not used here.
            if (typ == crcTypIntUcr)
            {
                vysledek = VypocetSouborUcr(soubor, out vypocitaneCrc);
                vypocitaneCrc2 = 0;
            }
            else
            {
                vysledek = VypocetSoubor(soubor, crcId, out vypocitaneCrc, out vypocitaneCrc2, out radekCRC, out davCRC);
            }
            if (vysledek >= 0)
            {
                crcDavka = NaformatujCrc(vypocitaneCrc, vypocitaneCrc2, typ, oddelovac, parametry);
                // The line is appended after any marker already in the file. Because VypocetSoubor
                // stops at the first marker, running again on a stamped file recomputes the same
                // values.
                if ((parametry & crcParZapisDoSouboru) > 0) //zapis do souboru
                {
                    try
                    {
                        FileStream objFs = File.Open(soubor, FileMode.Append);
                        try
                        {
                            FSWriteLine(objFs, crcDavka, typ);
                        }
                        finally
                        {
                            if (objFs != null) objFs.Dispose();
                        }
                    }
                    catch
                    {
                        return -4;
                    }
                }
                // Any non-negative result from the computation becomes 1.
                vysledek = 1;
            }

            return vysledek;
        }

        /// <summary>
        /// Returns 1 when the recomputed line equals the stored one (both trimmed), 0 otherwise,
        /// or a negative error. UCR has no stored line to compare, so it compares against an empty
        /// string.
        /// </summary>
        public static int KontrolaCrc(int typ, int oddelovac, int parametry, string soubor)
        {
            int vysledek = 0;
            int radekCRC;
            string davCRC;

            string crcId;
            uint vypocitaneCrc;
            uint vypocitaneCrc2;
            try
            {
                crcId = VratCrcId(typ); //ocekavane CRC, podle hlavicky bloku XML
            }
            catch
            {
                return -5;
            }
            if (typ == crcTypIntUcr)
            {
                vysledek = VypocetSouborUcr(soubor, out vypocitaneCrc);
                vypocitaneCrc2 = 0;
                radekCRC = -1;
                davCRC = "";
            }
            else
            {
                vysledek = VypocetSoubor(soubor, crcId, out vypocitaneCrc, out vypocitaneCrc2, out radekCRC, out davCRC);
            }
            if (vysledek >= 0)
            {
                // If no marker line was found, davCRC is empty and the result is 0.
                vysledek = (NaformatujCrc(vypocitaneCrc, vypocitaneCrc2, typ, oddelovac, parametry).Trim() == davCRC) ? 1 : 0;
            }

            return vysledek;
        }

        /// <summary>
        /// Only the text before the first line starting with crcId is checksummed. That line is
        /// returned trimmed in davCRC, with its 1-based number in radekCRC. If there is no such
        /// line, davCRC stays empty and radekCRC stays -1. Returns -1 when the file cannot be
        /// opened and -2 when reading fails.
        /// </summary>
        private static int VypocetSoubor(string soubor, string crcId, //identifikace tagu CRC
            out uint vypocitaneCrc1, out uint vypocitaneCrc2, //hodnoty jednotlivych algoritmu
            out int radekCRC, //cislo radku, kde je nalezeno CRC nebo -1 pro souborove crc
            out string davCRC) //string davky s CRC
        {
            uint crc32 = 0; //crc 1
            uint aSum = 0; //crc 2
            Int64 bytelen = 0;
            Int64 len;
            int crcIdLen = crcId.Length;
            uint[] table = new uint[256]; //pro vypocet CRC32
            string line = "";

            vypocitaneCrc1 = 0;
            vypocitaneCrc2 = 0;
            davCRC = "";
            radekCRC = -1;
            try
            {
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                FileStream objFs = File.Open(soubor, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); //otevreni pro vypocet CRC
                try
                {
                    uint c;
                    // Builds the 256-entry lookup table from the reflected CRC-32 polynomial
                    // 0xEDB88320, shifting each index right eight times.
                    for (int i = 0; i < 256; ++i)
                    {
                        c = (uint)i;
                        for (int k = 0; k < 8; ++k)
                        {
                            if ((c & 1) > 0) c = 0xEDB88320 ^ (c >> 1);
                            else c = (c >> 1);
                        }
                        table[i] = c;
                    }

                    int NrRadku = 1;

                    // FSReadLine removes CR and keeps LF, so "AB\r\n" contributes the characters
                    // 65, 66 and 10: aSum grows by 141 and bytelen by 3.
                    while ((line = FSReadLine(objFs)) != null)
                    {
                        if (line.Length >= crcIdLen && line.Substring(0, crcIdLen) == crcId)
                        {
                            davCRC = line.Trim(); //kontrolni davka
                            radekCRC = NrRadku;
                            break;
                        }
                        len = line.Length;
                        bytelen += len;
                        for (int i = 0; i < len; i++)
                        {
                            aSum = aSum + line[i];
                            // Each character is folded in against the top byte of the register,
                            // which then shifts left by eight.
                            crc32 = (crc32 << 8) ^ table[((crc32 >> 24) ^ line[i]) & 0xff];
                        }
                        NrRadku++;
                    }
                    // The total character count is fed in low byte first until it reaches zero, so
                    // empty content adds nothing. For example, a count of 300 feeds 44 and then 1.
                    len = bytelen;
                    while (len > 0)
                    {
                        crc32 = (crc32 << 8) ^ table[((crc32 >> 24) ^ len) & 0xff];
                        len >>= 8;
                    }
                    // Final complement; the mask changes nothing on a 32-bit uint.
                    crc32 = ~crc32 & 0xffffffff;

                    // The plain sum is reduced modulo 65535, so a sum of 65535 gives 0 and 70000
                    // gives 4465.
                    vypocitaneCrc1 = aSum % 65535;
                    vypocitaneCrc2 = crc32;
                }
                catch
                {
                    return -2;
                }
                finally
                {
                    if (objFs != null) objFs.Dispose();
                }
            }
            catch
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Vypocet crc souboru podle algoritmu UCR. Obsah je substituce ze zdroje:
        /// http://www.vbusers.com/codelib/codepost.asp?id=334
        /// </summary>
        private static int VypocetSouborUcr(string soubor, out uint vypocitaneCrc)
        {
            // A 16-bit sum of every raw byte of the file, CR included, starting from 65535 and
            // wrapping modulo 65536. A file holding the single byte 1 gives 0.
            ushort ucr = 65535;
            int nrChary;
            byte[] b = new byte[crcBufferUcrLength];
            vypocitaneCrc = 0;
            try
            {
                FileStream objFs = File.Open(soubor, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); //otevreni pro vypocet CRC
                try
                {
                    // Read may return fewer bytes than requested, so only nrChary bytes are added.
                    while ((nrChary = objFs.Read(b, 0, crcBufferUcrLength)) > 0)
                    {
                        for (int i = 0; i < nrChary; i++)
                        {
                            ucr = (ushort)(ucr + b[i]);
                        }
                    }
                }
                catch
                {
                    return -2;
                }
                finally
                {
                    if (objFs != null) objFs.Dispose();
                }
            }
            catch
            {
                return -1;
            }
            // The result is set only on success; on an error vypocitaneCrc stays 0.
            vypocitaneCrc = ucr;
            return 1;
        }

        /// <summary>
        /// Unknown types throw GException, which both public methods turn into -5. UCR maps to an
        /// empty prefix because it has no marker line.
        /// </summary>
        private static string VratCrcId(int typ) {
            if (typ == crcTypIntCrc) return crcTypIntCrcId;
            if (typ == crcTypIntLks) return crcTypIntLksId;
            if (typ == crcTypIntUcr) return "";
            if (typ == crcTypAdp) return crcTypAdpId;
            throw new GException(24100001, 24100001, typ);
        }

        /// <summary>
        /// oddelovac is a character code. For types 10 and 20 in CSV, the layout is prefix,
        /// separator, sum, separator, CRC, separator: type 10 with separator 59 and values 141 and
        /// 7 gives "CRC/@;141;7;". Without CSV, each value is padded to 11 characters after the
        /// prefix. UCR gives the bare number, type 100 gives "#CRC:" followed by sum, separator and
        /// CRC, and any other type gives an empty string.
        /// </summary>
        private static string NaformatujCrc(uint vypocitaneCrc1, uint vypocitaneCrc2, int typ, int oddelovac, int parametry)
        {
            if (typ == crcTypIntCrc || typ == crcTypIntLks) //CRC pro IDZ nebo LKS, pocitaji se oba algoritmy
            {
                if ((parametry & crcParCsv) > 0) //CSV
                    return string.Format(crcTypIntSegCsv,
                        VratCrcId(typ), Convert.ToChar(oddelovac), vypocitaneCrc1, Convert.ToChar(oddelovac), vypocitaneCrc2, Convert.ToChar(oddelovac));
                else //pevna sirka 11
                {
                    // Flag 4 pads on the left, so the digits end each 11-character field; without
                    // it, the digits start the field.
                    if ((parametry & crcParZarovnatVpravo) > 0) //zarovnavat vpravo
                        return string.Format(crcTypIntSegPev11, VratCrcId(typ), vypocitaneCrc1.ToString().PadLeft(11), vypocitaneCrc2.ToString().PadLeft(11));
                    return string.Format(crcTypIntSegPev11, VratCrcId(typ), vypocitaneCrc1.ToString().PadRight(11), vypocitaneCrc2.ToString().PadRight(11));
                }
            }
            if (typ == crcTypIntUcr) //CRC pro UDR
            {
                return string.Format(crcTypIntSegUcr, vypocitaneCrc1);
            }
            if (typ == crcTypAdp) //CRC pro SP ADP
            {
                return string.Format(crcTypAdpSeg, VratCrcId(typ), vypocitaneCrc1, Convert.ToChar(oddelovac), vypocitaneCrc2);
            }
            return "";
        }

        /// <summary>
        /// Reads one byte at a time and maps each byte to the char with the same code, so no text
        /// encoding is applied. CR bytes are dropped anywhere in the line, LF ends the line and is
        /// kept, and a last line without LF is returned as it is. Null comes back only at end of
        /// file with nothing collected, so a trailing lone CR also yields null.
        /// </summary>
        private static string FSReadLine(FileStream stream) {
            string Line = "";
            int B;
            while (true) {
                B = stream.ReadByte();
                if (B < 0) { //EOF
                    if (Line == "") return null;
                    break;
                }
                if (B == 13) continue; //preskocit CR
                if (B == LF) {
                    Line += Convert.ToChar((byte)B);
                    break;
                }
                Line += Convert.ToChar((byte)B);
            }
            return Line;
        }

        /// <summary>
        /// Writes the low byte of each char, which reverses FSReadLine's mapping for codes up to
        /// 255. LKS lines end with LF only and the others with CR LF; FSReadLine reads both back
        /// the same, since it drops CR.
        /// </summary>
        private static void FSWriteLine(FileStream stream, string radek, int typ)
        {
            foreach (char c in radek.ToCharArray())
            {
                stream.WriteByte((byte)c);
            }
            if (typ != crcTypIntLks) //LKS se CR neprida
                stream.WriteByte((byte) 13); //CR
            stream.WriteByte((byte) LF);
        }
    }
}
