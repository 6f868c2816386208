/*
 * Tests package handling that needs no device: reading a local package's manifest, rejecting a
 * file that is not a zip, building the download file name and parsing it back, listing package
 * files recursively, and formatting byte counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DrateZo.Tools;
using DrateZo.WP7Tools.Properties;
using DrateZo.WP7Tools.RemoteTools;
using DrateZo.WP7Tools.XapTools;
using Elvatec.Deploy.LocalTools;
using Xunit;

namespace Elvatec.Deploy.Tests
{
    public class PackageTests
    {
        [Fact]
        public void LocalPackageManifestIsRead()
        {
            Guid guid = Guid.NewGuid();
            string path = TestEnvironment.MakeXap(guid, "My App", "1.0.0.0");
            EzXap xap = new EzXap(path);

            // Reads the local package's manifest and file size, and leaves the xap Ready.
            xap.FetchHelper.FetchInfoFromLocalPath();

            Assert.Equal(guid, xap.AppGuid);
            Assert.Equal("My App", xap.AppName);
            Assert.Equal("1.0.0.0", xap.Version);
            Assert.Equal(new FileInfo(path).Length, xap.PackageSize);
            Assert.Same(EzXapOperationStatus.Ready, xap.Status);
        }

        [Fact]
        public void FileThatIsNotAZipThrowsZipException()
        {
            string path = Path.Combine(TestEnvironment.Root, "broken.xap");
            File.WriteAllText(path, "not a zip");

            // A file that is not a zip throws from the zip library while its info is read.
            Assert.ThrowsAny<Ionic.Zip.ZipException>(() => new EzXap(path).FetchHelper.FetchInfoFromLocalPath());
        }

        [Fact]
        public void DownloadNameParsesBackAsSortFilePathDoes()
        {
            Guid guid = Guid.NewGuid();
            RemoteEzXap xap = new RemoteEzXap(guid) { AppName = "My App", VersionOnZuneMarket = "1.0" };
            // The name comes from the same settings the download uses. GetCorrectFilePath turns
            // the space into an underscore, and ".tmp" marks a partial download.
            string filePath = FileOperation.GetCorrectFilePath(@"C:\dl\" + XapTools.GetRenamedXapFileName(
                xap, Settings.Default.XapNameFormat, Settings.Default.NameWithGuid, Settings.Default.NameAd)) + ".tmp";

            Assert.Equal(@"C:\dl\My_App_v1.0_" + guid + ".xap.tmp", filePath);

            // The parse of SortFilePath for a partial download.
            string name = filePath.Remove(filePath.Length - 8);
            string[] info = name.Split(new char[] { '_' });
            Assert.Equal(guid, new Guid(info[info.Length - 1]));
            Assert.Equal("1.0", info[info.Length - 2].Replace("v", ""));
            Assert.Equal("My App", name.Substring(
                name.LastIndexOf(@"\") + 1,
                name.IndexOf(info[info.Length - 2]) - name.LastIndexOf(@"\") - 2).Replace('_', ' '));
        }

        [Fact]
        public void ListFilesFindsFilesInSubfolders()
        {
            string dir = DirectoryOperation.CreateTemporaryDirectory();
            Directory.CreateDirectory(Path.Combine(dir, "a", "b"));
            File.WriteAllText(Path.Combine(dir, "top.xap"), "");
            File.WriteAllText(Path.Combine(dir, "a", "b", "deep.xap"), "");
            List<string> files = new List<string>();

            // ListFiles appends every file under the directory, including one two folders down.
            XapTools.ListFiles(new DirectoryInfo(dir), files);

            Assert.Equal(2, files.Count);
            Assert.Contains(Path.Combine(dir, "a", "b", "deep.xap"), files);
        }

        [Fact]
        public void ConvertByteThresholdsAreStrict()
        {
            // Each unit is used only above its threshold: 1024 stays in bytes and 1048576 stays as
            // 1024.00 KB, while 1536 shows as 1.50 KB.
            Assert.Equal("1024 Bytes", ByteConverter_Func.ConvertByte(1024));
            Assert.Equal("1.50 KB", ByteConverter_Func.ConvertByte(1536));
            Assert.Equal("1024.00 KB", ByteConverter_Func.ConvertByte(1048576));
            Assert.Equal("3.00 MB", ByteConverter_Func.ConvertByte(3 * 1048576L));
            Assert.Equal("2.00 GB", ByteConverter_Func.ConvertByte(2 * 1073741824L));
            Assert.Equal("2.00 TB", ByteConverter_Func.ConvertByte(2 * 1099511627776L));
        }
    }
}
