/*
 * Writes a byte array to a file, creating missing folders and replacing any existing file. Any
 * failure, including a null array, is caught, printed to the console and reported as false, so
 * callers learn of errors only through the return value.
 */
using System;
using System.IO;

namespace InfoAPILib
{
    public class InfoAPIFile
    {
        public static bool ByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            try
            {
                string _DirectoryName = System.IO.Path.GetDirectoryName(_FileName);
                // A bare file name has no directory part, so the file goes in the current
                // directory.
                if (!string.IsNullOrEmpty(_DirectoryName))
                {
                    System.IO.Directory.CreateDirectory(_DirectoryName);
                }
                // Open file for writing
                using (System.IO.FileStream _FileStream =
                   new System.IO.FileStream(_FileName, System.IO.FileMode.Create,
                                            System.IO.FileAccess.Write))
                {
                    // Writes a block of bytes to this stream using data from
                    // a byte array.
                    _FileStream.Write(_ByteArray, 0, _ByteArray.Length);

                    // close file stream
                    _FileStream.Close();
                }
            }
            catch (Exception _Exception)
            {
                Console.WriteLine("Exception caught in process: {0}",
                                   _Exception.ToString());
                return false;
            }

            return true;
        }
    }
}
