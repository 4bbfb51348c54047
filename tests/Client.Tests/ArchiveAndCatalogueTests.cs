/*
 * Checks two parts of the client's update chain against files built in a fresh temporary folder:
 * the Zipper, which opens a dated package archive, and UpdateInfo, which reads the update
 * catalogue. Package writes zip archives whose entries each hold the text "content of " plus the
 * entry name, so an extracted file can be checked against its name. Catalogue writes an
 * UpdateInfo.xml with a chosen file version. Each test gets its own folder through _dir, because
 * xUnit makes a new instance of the class for every test, so the packages of one test never reach
 * another.
 */
using BRADEDEX.Compression;
using BRADEDEX.UpdateInfo;
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Client.Tests
{
    public class ArchiveAndCatalogueTests
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("zipper").FullName;

        private string Package(string name, params string[] entries)
        {
            string path = Path.Combine(_dir, name);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string entry in entries)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                    {
                        writer.Write("content of " + entry);
                    }
                }
            }
            return path;
        }

        [Fact]
        public void ZipperKeepsTheNewestDatedArchiveAndListsItsEntries()
        {
            string older = Package("BRADEDEX_M3_2026-11-30.zip", "old.bin");
            string newest = Package("BRADEDEX_M3_2026-12-01.zip", "UpdateInfo.xml", "fw/M3.bin");
            string oldest = Package("BRADEDEX_M3_2025-01-15.zip", "oldest.bin");

            // The three names differ only in their date, and the oldest is the one passed in. The
            // asserts expect the Zipper to end up with the 2026-12-01 package, list its entries in
            // the order they were written, and leave the two older packages deleted from the
            // folder.
            Zipper zipper = new Zipper(oldest, Path.Combine(_dir, "out"));

            Assert.Equal(new[] { "UpdateInfo.xml", "fw/M3.bin" }, zipper.FilesInArchive);
            Assert.Equal(2, zipper.ZipEntries);
            Assert.True(File.Exists(newest));
            Assert.False(File.Exists(older));
            Assert.False(File.Exists(oldest));
        }

        [Fact]
        public void ZipperExtractsAnEntryIntoItsFolderAndRefusesOneThatLeavesIt()
        {
            // "../evil.bin" is an entry whose path climbs out of the target folder, and
            // "missing/M3.bin" sits in a subfolder under the same file name.
            Package("BRADEDEX_M3_2026-12-01.zip", "M3.bin", "../evil.bin", "missing/M3.bin");
            string target = Path.Combine(_dir, "out");
            Zipper zipper = new Zipper(Path.Combine(_dir, "BRADEDEX_M3_2026-12-01.zip"), target);

            Assert.True(zipper.UnCompressFile("M3.bin"));
            Assert.Equal("content of M3.bin", File.ReadAllText(Path.Combine(target, "M3.bin")));
            // A name with no entry is expected to give false, but the climbing entry must throw
            // IOException rather than return false. The last assert checks that evil.bin was not
            // written where "../" from the out folder would put it.
            Assert.False(zipper.UnCompressFile("absent.bin"));
            Assert.Throws<IOException>(() => zipper.UnCompressFile("../evil.bin"));
            Assert.False(File.Exists(Path.Combine(_dir, "evil.bin")));
        }

        /// <summary>
        /// Only Fileversion varies between calls. The release date, the DE country block and the
        /// 512-character Security text are fixed, and that Security text is not a valid signature.
        /// </summary>
        private string Catalogue(string fileversion)
        {
            string path = Path.Combine(_dir, "UpdateInfo.xml");
            File.WriteAllText(path, "<UpdateInfo><Fileversion>" + fileversion + "</Fileversion><Releasedate>2026-12-01T00:00:00</Releasedate>"
                + "<Country Name=\"DE\"><Software><Version>3.10</Version><Firmware><Version>3.10</Version><ID>M3.bin</ID></Firmware></Software></Country>"
                + "<Security>" + new string('A', 512) + "</Security></UpdateInfo>");
            return path;
        }

        [Fact]
        public void UpdateInfoRefusesAnOldFileVersionAndAnUnverifiedSignature()
        {
            // Version 2.9 is expected to throw a plain Exception with exactly this message.
            // Version 3 passes the version check and is then expected to give null, which the
            // test's name ties to the unverified signature.
            Exception old = Assert.Throws<Exception>(() => UpdateInfo.DeSerialize(Catalogue("2.9")));
            Assert.Equal("Update file has the wrong file version!", old.Message);
            Assert.Null(UpdateInfo.DeSerialize(Catalogue("3")));
        }
    }
}
