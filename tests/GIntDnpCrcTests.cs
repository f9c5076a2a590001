/*
 * Checks GIntDnpCrc's two static functions on small ASCII batch files. VypocetCrc computes a
 * file's checksums, appends a CRC line and returns that line. KontrolaCrc checks a file that ends
 * in such a line. Both return 1 on success and negative codes on errors, and KontrolaCrc returns 0
 * on a mismatch. The type argument chooses the line's format, and the character after it is the
 * separator.
 */
using System.IO;
using System.Text;
using Telvovio.Int.Server;
using Xunit;

namespace Telvovio.Int.Tests
{
  public class GIntDnpCrcTests
  {
    private static string Davka(string text)
    {
      string sFile = Path.GetTempFileName();
      File.WriteAllBytes(sFile, Encoding.ASCII.GetBytes(text));
      return sFile;
    }

    /// <summary>
    /// The helper asserts success and returns the appended line, so format tests can compare it.
    /// </summary>
    private static string Crc(int typ, int parametry, string text)
    {
      string sLine;
      Assert.Equal(1, GIntDnpCrc.VypocetCrc(typ, ';', parametry, Davka(text), out sLine));
      return sLine;
    }

    [Fact]
    public void VypocetCrcAppendsLineThatKontrolaCrcAccepts()
    {
      string sFile = Davka("HDR;1\r\nradek 2\r\n");
      string sLine;
      // The line is appended with the CRLF the file already uses. KontrolaCrc then accepts the
      // file with that line included.
      Assert.Equal(1, GIntDnpCrc.VypocetCrc(10, ';', 3, sFile, out sLine));
      Assert.Equal("HDR;1\r\nradek 2\r\n" + sLine + "\r\n", File.ReadAllText(sFile));
      Assert.Equal(1, GIntDnpCrc.KontrolaCrc(10, ';', 1, sFile));
      // Fixed width, left-aligned: the padding at the line's end is not part of the comparison.
      sFile = Davka("HDR;1\r\n");
      GIntDnpCrc.VypocetCrc(10, ';', 2, sFile, out sLine);
      Assert.Equal(1, GIntDnpCrc.KontrolaCrc(10, ';', 0, sFile));
    }

    [Fact]
    public void LineFormatsFollowTheType()
    {
      // "A\n": plain sum 65 + 10 = 75; the CRC value is the same for every format.
      string sCsv = Crc(10, 1, "A\n");
      Assert.StartsWith("CRC/@;75;", sCsv);
      Assert.EndsWith(";", sCsv);
      string sCrc32 = sCsv.Split(';')[2];
      // Parameter 0 gives the fixed-width form: the prefix, then each value left-aligned in 11
      // characters. Type 20 with parameter 4 right-aligns the values after LKS/@.
      Assert.Equal("CRC/@" + "75".PadRight(11) + sCrc32.PadRight(11), Crc(10, 0, "A\n"));
      Assert.Equal("LKS/@" + "75".PadLeft(11) + sCrc32.PadLeft(11), Crc(20, 4, "A\n"));
      Assert.Equal("#CRC:75;" + sCrc32, Crc(100, 0, "A\n"));
      // UCR: 16-bit sum of the bytes starting at 65535: 65535 + 65 + 10 wraps to 74.
      Assert.Equal("74", Crc(40, 0, "A\n"));
    }

    [Fact]
    public void CrLfAndLfLinesGiveTheSameChecksum()
    {
      // The checksums ignore the CR of CRLF line endings.
      Assert.Equal(Crc(10, 1, "a\nb\n"), Crc(10, 1, "a\r\nb\r\n"));
    }

    [Fact]
    public void LksIsAppendedWithLfAlone()
    {
      string sFile = Davka("x\n");
      string sLine;
      GIntDnpCrc.VypocetCrc(20, ';', 3, sFile, out sLine);
      Assert.Equal("x\n" + sLine + "\n", File.ReadAllText(sFile));
      Assert.Equal(1, GIntDnpCrc.KontrolaCrc(20, ';', 1, sFile));
    }

    [Fact]
    public void KontrolaCrcOfChangedLineGivesZero()
    {
      string sFile = Davka("radek 1\r\n");
      string sLine;
      GIntDnpCrc.VypocetCrc(10, ';', 3, sFile, out sLine);
      File.WriteAllText(sFile, File.ReadAllText(sFile).Replace("radek 1", "radek 2"));
      // One changed character makes the check return 0 rather than an error code.
      Assert.Equal(0, GIntDnpCrc.KontrolaCrc(10, ';', 1, sFile));
    }

    [Fact]
    public void MissingFileAndUnknownTypeGiveErrors()
    {
      string sLine;
      // A missing file gives −1, and an unknown type 7 gives −5 from both functions.
      Assert.Equal(-1, GIntDnpCrc.VypocetCrc(10, ';', 1, Path.Combine(Path.GetTempPath(), "neni.txt"), out sLine));
      Assert.Equal(-5, GIntDnpCrc.VypocetCrc(7, ';', 1, Davka("x\n"), out sLine));
      Assert.Equal(-5, GIntDnpCrc.KontrolaCrc(7, ';', 1, Davka("x\n")));
    }
  }
}
