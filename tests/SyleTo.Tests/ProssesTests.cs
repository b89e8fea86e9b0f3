/*
 * Checks prosses.Write against a temp ini file. A repeated key keeps its last value, sections stay
 * in order of first use, and each call echoes the section and then key=value. With a null iniFile
 * the call still echoes but writes nothing to the file.
 */
using System;
using System.IO;
using Xunit;

public class ProssesTests
{
    [Fact]
    public void WriteUpdatesTheIniFileAndEchoesTheEntry()
    {
        string ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
        string output = ImageToPdfTests.CaptureConsole(() =>
        {
            prosses.iniFile = ini;
            prosses.Write("s1", "k", "1");
            prosses.Write("s1", "k", "2");
            prosses.Write("s2", "x", "y");
            prosses.iniFile = null;
            prosses.Write("s3", "z", "1");
        });
        Assert.Equal(new[] { "[s1]", "k=2", "[s2]", "x=y" }, File.ReadAllLines(ini));
        File.Delete(ini);
        Assert.Equal(string.Join(Environment.NewLine, "s1", "k=1", "s1", "k=2", "s2", "x=y", ""), output);
    }
}
