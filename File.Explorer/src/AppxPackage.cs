/*
 * Looks up facts about installed app packages through the Windows package APIs and the files in a
 * package folder. GetFullPathByPackageName opens a package-info handle for a full package name and
 * returns the install folder from its first PACKAGE_INFO entry, or null when a call fails.
 * FindMinimumQualifiedImagePath then searches such a folder for the scaled variant of an image
 * asset that best fits a requested size.
 */
using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;

namespace File.Explorer
{
    public class AppxPackage
    {
        private AppxPackage(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public string FullPath { get; private set; }
        public string Publisher { get; private set; }
        public string PublisherId { get; private set; }
        public string ResourceId { get; private set; }
        public string FamilyName { get; private set; }
        public string ApplicationUserModelId { get; private set; }
        public string Logo { get; private set; }

        public string PublisherDisplayName { get; private set; }
        public string Description { get; private set; }
        public string DisplayName { get; private set; }

        public bool IsFramework { get; private set; }
        public Version Version { get; private set; }
        public AppxPackageArchitecture ProcessorArchitecture { get; private set; }

        #region 绝对路径

        public static string GetFullPathByPackageName(string fullName)
        {
            // A nonzero result means the package could not be opened, so there is no handle to
            // close and the method returns before the try block.
            var hr = OpenPackageInfoByFullName(fullName, 0, out var packageInfoReference);
            if (hr != 0)
                return null;
            uint bufferLength = 0, count = 0;
            var buffer = IntPtr.Zero;
            try
            {
                bufferLength = 0;
                // The first call passes a null buffer so that it only reports the required byte
                // size in bufferLength; its return code is ignored and only the size is used.
                GetPackageInfo(packageInfoReference, 0, ref bufferLength, (ManagedArrayPointer<PACKAGE_INFO>)IntPtr.Zero, out count);
                if (bufferLength <= 0)
                    return null;
                if (bufferLength > 0)
                {
                    // The second call fills a buffer of exactly the reported size, which is then
                    // read as a PACKAGE_INFO whose path field holds the install folder.
                    buffer = Marshal.AllocHGlobal((int)bufferLength);
                    hr = GetPackageInfo(packageInfoReference, 0, ref bufferLength, (ManagedArrayPointer<PACKAGE_INFO>)buffer, out count);
                    if (hr != 0)
                        return null;
                    var pkgInfo = Marshal.PtrToStructure<PACKAGE_INFO>(buffer);
                    return pkgInfo.path;
                }
            }
            finally
            {
                // Runs on every return after the handle is opened, so the unmanaged buffer is
                // freed and the package-info handle closed even when a call fails.
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
                ClosePackageInfo(packageInfoReference);
            }

            return null;
        }

        #region 通过资源名称获取图片路径

        ///<summary>  
        ///根据期望的大小查找包中最低限定符匹配。  
        ///</summary>  
        ///<param name="fullPath">软件包的根目录</param>  
        ///<param name="resourceName">来自清单的图像资产的相对路径</param> 
        ///<param name="desireSize">期望最佳匹配大小（如果找不到最佳匹配，则得到一个更大的，不要小于期望值）</param>  
        ///<returns>找到的资产的完整路径，如果没有找到匹配则为null。</returns>  
        public static string FindMinimumQualifiedImagePath(string fullPath, string resourceName, int desireSize)
        {
            if (resourceName == null) throw new ArgumentNullException(nameof(resourceName));

            // 检查给定的大小直接匹配  
            var fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(resourceName);
            var ext = System.IO.Path.GetExtension(resourceName);
            var targetSize = int.MaxValue;
            string? bestFit = null;
            int nSize;
            // Variants sit beside the asset as name.targetsize-N.ext, so logo.png has variants
            // such as logo.targetsize-48.png. The pattern matches these in the asset's own folder
            // under fullPath, and a missing folder makes EnumerateFiles throw.
            foreach (var file in System.IO.Directory.EnumerateFiles(
                         System.IO.Path.Combine(fullPath, System.IO.Path.GetDirectoryName(resourceName)!),
                         fileNameNoExt + ".targetsize-*" + ext))
            {
                var withoutExt = System.IO.Path.GetFileNameWithoutExtension(file);
                // The size is the text after ".targetsize-" up to the extension; names with more
                // qualifiers, such as logo.targetsize-48_altform-unplated, fail int.TryParse and
                // are skipped.
                var nStrIndex = withoutExt.IndexOf(".targetsize-", StringComparison.Ordinal) + ".targetsize-".Length;
                var str = withoutExt;
                var nEndIndex = nStrIndex;
                if (int.TryParse(str.Substring(nEndIndex, str.Length - nEndIndex), out nSize))
                {
                    // Keeps the smallest size that is not below desireSize: with sizes 16, 48 and
                    // 256 and desireSize 32, the result is the 48 file.
                    if (nSize >= desireSize && nSize < targetSize)
                    {
                        // 获取更大的  
                        targetSize = nSize;
                        bestFit = file;
                    }
                }
            }

            // 找到合适的就返回：  
            if (bestFit != null)
                return bestFit;
            // When every variant is smaller than desireSize, or none exists, the result is null; a
            // smaller image is never returned.
            return null;
        }

        #endregion

        #endregion
        
    }
}
