/*
 * Reads resources embedded in the executing assembly. LoadDll copies a resource's bytes into a
 * buffer and loads them as an assembly. LoadToStream hands back the open resource stream, which
 * the caller then owns.
 */
using System.IO;
using System.Reflection;

namespace Autorun.ResourceDll
{
    class ResourceAssembly
    {
        //      LoadDll()
        // Load DLL / EXE from resource file
        public static Assembly LoadDll(string ResourceName)
        {
            byte[] buff = null;
            // An unknown resource name yields a null stream, so stream.Length throws here.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
            {
                buff = new byte[stream.Length];
                stream.Read(buff, 0, (int)stream.Length);
                return Assembly.Load(buff);
            }
        }

        public static Stream LoadToStream(string ResourceName)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);
        }
    }
}
