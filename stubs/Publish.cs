// Stand-in for the GAC calls of System.EnterpriseServices.Internal.Publish, which Mono does not
// implement. The GAC is part of the Windows host: here a "gac" folder beside the running tool
// takes the assemblies instead.
using System;
using System.IO;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        private static readonly string GacFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gac");

        public void GacInstall(string assemblyPath)
        {
            if (File.Exists(assemblyPath))
            {
                Directory.CreateDirectory(GacFolder);
                File.Copy(assemblyPath, GacPath(assemblyPath), true);
            }
        }

        public void GacRemove(string assemblyPath)
        {
            string gacPath = GacPath(assemblyPath);
            if (File.Exists(gacPath))
            {
                File.Delete(gacPath);
            }
        }

        private static string GacPath(string assemblyPath)
        {
            // The installer joins its paths with backslashes, so both separators end a folder.
            return Path.Combine(GacFolder, assemblyPath.Substring(assemblyPath.LastIndexOfAny(new[] { '\\', '/' }) + 1));
        }
    }
}
