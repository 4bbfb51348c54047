namespace BRADEDEX.Compression
{
    using System;
    using System.IO;
    using ICSharpCode.SharpZipLib.Zip;

    /// <summary>
    /// Class zip.
    /// </summary>
    public class Zipper
    {
        // ReSharper disable InconsistentNaming
        /// <summary>
        /// hold the name of the archive
        /// </summary>
        private string _s_ziparchive;

        /// <summary>
        /// holds the path to temp direcotry
        /// </summary>
        private string _s_tempdir;

        /// <summary>
        /// Holds a string array of entries in the zip archive.
        /// </summary>
        private string[] _sa_filesinarchive;

        /// <summary>
        /// Holds integer number of entries in archive.
        /// </summary>
        private int _i_zipentries = 0;
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Gets a list of files in an archive.
        /// </summary>
        public string[] FilesInArchive
        {
            get
            {
                return _sa_filesinarchive;
            }
        }

        /// <summary>
        /// gets the number of files in an archive.
        /// </summary>
        public int ZipEntries
        {
            get
            {
                return _i_zipentries;
            }
        }

        /// <summary>
        /// Constructor: arguments are archive file name and a temp directory.
        ///     it is a good idea to use %temp% as a directory name.eg: env($TEMP);
        /// </summary>
        /// <param name="Archive">path to archive, or just archive name</param>
        /// <param name="TmpDir">Path to temporary directory. This is the expansion path ( the temp path )</param>
        public Zipper(string Archive, string TmpDir)
        {
            // The temporary directory is created only when a file is extracted, not here.
            this._s_tempdir = TmpDir;

            //// scan archive dir:
            //// if there is more than one archive ( possible case if the archive name is mskb937191
            //// then get the archive with the most recent date and delet the others;
            //// else leave onoe archive, use it.
            //// n.b. : this is a guard against sloppy archive handling, which is a daily menace.
            this._s_ziparchive = this.SetArchiveToNewestArchive(Archive);

            // When no archive is left, FilesInArchive is null and ZipEntries is zero rather than
            // an empty list.
            if (File.Exists(this._s_ziparchive))
            {
                this._sa_filesinarchive = this.GetZippedEntries(this._s_ziparchive);
                this._i_zipentries = this._sa_filesinarchive.Length;
            }
            else
            {
                this._sa_filesinarchive = null;
                this._i_zipentries = 0;
            }
        }

        /// <summary>
        /// Wrapper around private UncompressFile to ensure backward compatibility
        /// can be removed on next major version
        /// !!!! it is depreciated !!!!
        /// </summary>
        /// <param name="Filename">Name of the file to be expanded.</param>
        /// <returns>bool of success or fail.</returns>
        public bool UnCompressFile(string Filename)
        {
            return this.UncompressFile(Filename);
        }

        /// <summary>
        /// gets me zipped entries from glob
        /// </summary>
        /// <param name="Filename">Name of the archive.</param>
        /// <returns>String array of arcive entries.</returns>
        private string[] GetZippedEntries(string Filename)
        {
            bool flag_hasmoreentries = true;
            string[] sa_entries = new string[0];
            // The whole archive is scanned in order; names are collected in archive order, folder
            // entries included.
            FileStream fs = File.Open(Filename, FileMode.Open);
            ZipInputStream zip = new ZipInputStream(fs);

            try
            {
                //// first, get all the entries, stick them into string array
                do
                {
                    ZipEntry en = zip.GetNextEntry();
                    if (en == null)
                    {
                        flag_hasmoreentries = false;
                    }
                    else
                    {
                        // The array grows by one element per entry, so the cost rises with the
                        // square of the entry count.
                        Array.Resize(ref sa_entries, sa_entries.Length + 1);
                        sa_entries[sa_entries.Length - 1] = en.Name;
                    }
                }
                while (flag_hasmoreentries);
            }
            finally
            {
                //// cleanup, also when a damaged archive throws, so that it is not left locked.
                zip.Close();
                fs.Close();
                fs = null;
                zip = null;
            }
            return sa_entries;
        }

        /// <summary>
        /// Unpacks a named file from a zip archive.
        /// caution: each zip stream can contain multiple file objectss!
        /// </summary>
        /// <param name="Filename">the name of the file to be unpacked from thze archive.</param>
        /// <returns>a returne boolean ( true for success. )</returns>
        private bool UncompressFile(string Filename)
        {
            int nBytesread;
            if (!File.Exists(this._s_ziparchive))
            {
                return false;
            }

            ZipFile zfs = new ZipFile(this._s_ziparchive);
            try
            {
                //// segregate: if this is a folder, create it as a subfolder for the _tempdir.
                //// otherwise assume it is a file and uncompress.
                if (!Directory.Exists(this._s_tempdir))
                {
                    Directory.CreateDirectory(this._s_tempdir);
                }

                // The name must match the entry exactly as stored in the archive, including folder
                // separators.
                ZipEntry ze = zfs.GetEntry(Filename);

                if (ze == null)
                {
                    return false;
                }

                if (ze.IsDirectory)
                {
                    // A folder entry only creates the directory; files below it are not extracted
                    // by this call.
                    Directory.CreateDirectory(GetEntryTarget(this._s_tempdir, ze.Name));
                }
                else
                {
                    // The entry is read a second time below through a sequential stream that scans
                    // the archive for the matching name.
                    Stream entryStream = zfs.GetInputStream(ze);
                    FileStream fs = null;
                    ZipInputStream isZip = null;
                    try
                    {
                        fs = new FileStream(this._s_ziparchive, FileMode.Open, FileAccess.Read);
                        isZip = new ZipInputStream(fs);

                        ZipEntry entry;
                        do
                        {
                            entry = isZip.GetNextEntry();
                            // Every entry with this exact name is written, so a later duplicate
                            // overwrites an earlier one in the same target file.
                            if (entry != null && entry.Name == Filename)
                            {
                                string sTarget = GetEntryTarget(this._s_tempdir, entry.Name);
                                using FileStream ofs = new FileStream(sTarget, FileMode.Create, FileAccess.Write);
                                int intsize = 1024;
                                byte[] buf = new byte[intsize];
                                // The write runs once after the final zero-byte read; writing zero
                                // bytes leaves the file unchanged.
                                do
                                {
                                    nBytesread = isZip.Read(buf, 0, buf.Length);
                                    ofs.Write(buf, 0, nBytesread);
                                }
                                while (nBytesread > 0);

                                ofs.Close();
                            }
                        }
                        while (entry != null);
                    }
                    finally
                    {
                        // The streams are closed in a finally block so the archive file is not
                        // left locked when extraction throws.
                        fs.Close();
                        isZip.Close();
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                zfs.Close();
            }

            return true;
        }

        /// <summary>
        /// Builds the output path for an archive entry below the given directory.
        /// </summary>
        /// <param name="BaseDir">directory the entry is expanded into.</param>
        /// <param name="EntryName">name of the entry in the archive.</param>
        /// <returns>full path of the entry below the directory.</returns>
        private static string GetEntryTarget(string BaseDir, string EntryName)
        {
            // The trailing separator makes the prefix check match only whole directory names, so a
            // sibling such as "tmp2" does not pass as lying under "tmp".
            string sRoot = Path.GetFullPath(BaseDir + Path.DirectorySeparatorChar);
            string sTarget = Path.GetFullPath(BaseDir + Path.DirectorySeparatorChar + EntryName);
            // An entry name holding ".." or a rooted path resolves outside the directory; such an
            // entry throws instead of being written there.
            if (!sTarget.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Archive entry '" + EntryName + "' lies outside the target directory.");
            }

            return sTarget;
        }

        /// <summary>
        /// This function does checking on file naming - we use the archive with the newest
        /// date in its name and delete all other archives of the same extension in its folder.
        /// </summary>
        /// <param name="Archive">path to the archive</param>
        /// <returns>a file name for the archive, eg "c:\gash\garglebrained\kb999999.zip"</returns>
        private string SetArchiveToNewestArchive(string Archive)
        {
            // A bare file name gives an empty directory here, which Directory.GetFiles rejects.
            string sdir = Path.GetDirectoryName(Archive);
            string sext = "*" + Path.GetExtension(Archive);
            string[] saArchives = Directory.GetFiles(sdir, sext);
            // If no file name parses as a date, the requested archive is kept and every other
            // archive with the same extension in the folder is deleted.
            string sNewestArchive = Archive;
            DateTime dtTimestamp = DateTime.MinValue;
            foreach (string nm in saArchives)
            {
                // The ten characters just before the last dot are read as a date, so a name like
                // "kb_2013-05-07.zip" is dated from "2013-05-07"; names with fewer than ten
                // characters before the dot are skipped.
                int dotIndex = nm.LastIndexOf(".");
                if (dotIndex < 10)
                {
                    continue;
                }

                string str = nm.Substring(dotIndex - 10, 10);
                DateTime dt2;
                if (DateTime.TryParse(str, out dt2))
                {
                    // Only the date part is compared, and the first of several archives on the
                    // same day is kept because a tie is not greater.
                    if (dt2.Date.CompareTo(dtTimestamp) > 0)
                    {
                        sNewestArchive = nm;
                        dtTimestamp = dt2;
                    }
                }
            }

            //// we now remove all the older archives.
            foreach (string sArchive in saArchives)
            {
                // Every file matched by the extension pattern other than the kept one is deleted,
                // whether or not its name held a date.
                if (sArchive != sNewestArchive)
                {
                    File.Delete(sArchive);
                }
            }

            return sNewestArchive;
        }

        /// <summary>
        /// uncompresses a zipfile.
        /// </summary>
        /// <param name="SrcFile">Source file: path + filename to where the archive lives.</param>
        /// <param name="DstFile">path to where the archive should be expanded.</param>
        /// <param name="BufferSize">mwmory buffer (byte array) size in bytes</param>
        public void UnZip(string SrcFile, string DstFile, int BufferSize)
        {
            int nbytesread;

            // test that the file exists.
            if (!File.Exists(SrcFile))
            {
                return;
            }

            // ok, we can onmow read it.
            using FileStream fs = new FileStream(SrcFile, FileMode.Open, FileAccess.Read);
            using ZipInputStream isZip = new ZipInputStream(fs);
            // Only the first entry is unpacked; on an empty archive it is null and reading its
            // name throws.
            ZipEntry entry = isZip.GetNextEntry();
            // DstFile is the target directory; the entry name is appended to it and checked to
            // stay below it.
            using FileStream osFile = new FileStream(GetEntryTarget(DstFile, entry.Name), FileMode.Create, FileAccess.Write);

            //// need a buffer to hold the data.
            byte[] s_buffer = new byte[BufferSize];

            //// write the file:
            do
            {
                nbytesread = isZip.Read(s_buffer, 0, s_buffer.Length);
                osFile.Write(s_buffer, 0, nbytesread);
            }
            while (nbytesread > 0);

            //// cleanup - we might have to search further down for other files.
            isZip.Close();
            osFile.Close();
            fs.Close();
        }
    }
}
