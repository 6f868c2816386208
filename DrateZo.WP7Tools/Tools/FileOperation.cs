namespace DrateZo.Tools
{
    using System.IO;

    public static class FileOperation
    {
        /// <summary>
        /// Replaces what a file name can't hold with '_', in the file-name part only.
        /// </summary>
        public static string GetCorrectFilePath(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            string correctName = fileName;
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                correctName = correctName.Replace(invalidChar, '_');
            }

            return filePath.Substring(0, filePath.Length - fileName.Length) + correctName;
        }
    }

    public static class DirectoryOperation
    {
        /// <summary>
        /// Makes a new empty folder under the system temp folder and returns its path.
        /// </summary>
        public static string CreateTemporaryDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }
    }
}
