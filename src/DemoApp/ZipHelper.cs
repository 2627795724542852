/*
 * Extracts a zip file into a folder with SharpZipLib's FastZip, and the null filter extracts every
 * entry.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace DemoApp
{
    public static class ZipHelper
    {
        /// <summary>
        /// 解压zip文件到指定目录（保留目录结构）
        /// </summary>
        public static void UnZipFile(string zipFile, string targetFolder)
        {
            new FastZip().ExtractZip(zipFile, targetFolder, null);
        }
    }
}
