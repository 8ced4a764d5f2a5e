/*
 * Stores settings and cached lists as XML files in a ZUSIBU folder under the user's application
 * data, with one fixed file name per supported type. ReadData falls back to a new default instance
 * on any read or deserialisation failure; if the folder was missing, it creates it so a later
 * WriteData can succeed. ExeNewer compares the running executable's write time with a stored
 * file's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZUSIBU.Common
{
    public static class SettingsIO
    {
        /// <summary>
        /// True when the executable was written after the stored file for type t. For a missing
        /// file, FileInfo reports a write time far in the past, so the result is true.
        /// </summary>
        public static bool ExeNewer(Type t)
        {
            var exeInfo = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            var settInfo = new FileInfo(PathName(t));
            return exeInfo.LastWriteTimeUtc > settInfo.LastWriteTimeUtc;
        }

        static readonly Dictionary<Type, string> FileNames = new Dictionary<Type, string>
        {
            { typeof(ZUSIBUSettings), "settings.xml" },
            { typeof(ZUSIBU.Classes.ZuegeCls), "zuege.xml" },
            { typeof(ZUSIBU.Classes.FPNDict), "fahrplaene.xml" },
            { typeof(ZUSIBU.Classes.Strecken), "strecken.xml" }
        };

        /// <summary>
        /// A type that is not in FileNames throws KeyNotFoundException here.
        /// </summary>
        private static string PathName(Type key) => Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZUSIBU"), FileNames[key]);

        public static T ReadData<T>()
        {
            try
            {
                using (XmlReader rdr = XmlReader.Create(PathName(typeof(T))))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    return (T)xs.Deserialize(rdr);
                }
            }
            catch (Exception ex)
            {
                // Only a missing folder is created. Any other failure, such as a missing file or
                // invalid XML, just yields defaults.
                if (ex.GetType().Equals(typeof(DirectoryNotFoundException)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(PathName(typeof(T))));
                }
                // This fallback requires T to have a public parameterless constructor.
                return (T)Activator.CreateInstance(typeof(T));
            }
        }

        public static T WriteData<T>(T data)
        {
            // CreateText overwrites an existing file. The same data object is returned to the
            // caller.
            using (TextWriter writer = File.CreateText(PathName(typeof(T))))
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                xs.Serialize(writer, data);
            }
            return data;
        }
    }
}
