/*
 * Holds one attachment as received from the service and writes its Base64 content to disk. Save
 * builds the target path from a folder and either a caller-given name or the attachment's own
 * file_name. Only the attachment's own name is checked against leaving the folder. The content is
 * then decoded and written unless the type is STRING.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    public class InfoAPIAttachment
    {
        [DataMember(EmitDefaultValue = false)]
        public string id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string type { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string _class_name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string last_update { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string content { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string file_name { get; set; }

        public string Save(string pSavePath, string pFileName = "")
        {
            string destinationPath;
            if (string.IsNullOrEmpty(pSavePath))
            {
                destinationPath = "";
            } else
            {
                // A backslash joins folder and name, so "out" and "a.txt" give "out\a.txt"; an
                // empty folder leaves the bare name, relative to the current directory.
                destinationPath = pSavePath + @"\";
            }
            if (string.IsNullOrEmpty(pFileName))
            {
                destinationPath += file_name;
                if (!IsInsideFolder(pSavePath, destinationPath))
                {
                    throw new InvalidOperationException("Attachment file name '" + file_name + "' points outside of the save path.");
                }
            } else
            {
                destinationPath += pFileName;
            }


            // For STRING attachments nothing is written, but the path is still returned.
            if (type != "STRING")
            {
                byte[] attachmentData = System.Convert.FromBase64String(content);
                InfoAPIFile.ByteArrayToFile(destinationPath, attachmentData);
            }
            return destinationPath;
        }

        private static bool IsInsideFolder(string pFolder, string pPath)
        {
            string folder = Path.GetFullPath(string.IsNullOrEmpty(pFolder) ? "." : pFolder);
            // The trailing separator stops a sibling such as "C:\data2" from matching the prefix
            // "C:\data"; the comparison also ignores case.
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(pPath).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

    }
}
