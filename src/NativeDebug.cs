/*
 * Binds WriteGameToFile from the native libAI library, which takes a file name.
 */
using System.Runtime.InteropServices;




public static class NativeDebug
{
    [DllImport("libAI")]
    public static extern void WriteGameToFile(string fileName);
}
