/*
 * Holds the mod's saved state as a plain XML-serialized class and reads and writes it in one file
 * named after the namespace in Unity's persistentDataPath. Failures are logged to the Unity log
 * and the mod console instead of being thrown; a missing or unreadable file yields a fresh
 * SaveData with its field defaults.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System;
using MSCLoader;

namespace TheRusckoRestorationProject
{
    public class SaveData
    {
        // Fleetari
        public int fleetariDay;
        public bool fleetariOrdered;
        public bool fleetariWaitOpen;

        // Main
        public bool restorationDone;
        public bool keysPickedup;
        public bool roofrackInstalled;
        public bool mattressInstalled;
        public bool inspected;
        public bool frontPlateInstalled;
        public bool rearPlateInstalled;
        /// <summary>
        /// Defaults used when no save exists; these are world-space poses, since the rack and
        /// mattress are spawned without a parent.
        /// </summary>
        public Vector3 rackPosition = new Vector3(1553.808f, 5.294474f, 732.7261f);
        public Vector3 rackRotation = new Vector3(341.6604f, 242.0023f, 0.06876634f);
        public Vector3 mattressPosition = new Vector3(1553.143f, 4.606474f, 732.9406f);
        public Vector3 mattressRotation = new Vector3(294.8315f, 285.143f, 180.3768f);
        public int frontInteriorLightState = 1;
        public int rearInteriorLightState = 1;
    }

    public class SaveUtility
    {
        private static string modName = typeof(SaveUtility).Namespace;
        /// <summary>
        /// Fixed when the class is first used, e.g.
        /// persistentDataPath/TheRusckoRestorationProject.xml.
        /// </summary>
        private static string path = Path.Combine(Application.persistentDataPath, modName + ".xml");

        public static void WriteFile<T>(T saveData)
        {
            try
            {             
                // Overwrites
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix and namespace stop the serializer from writing xsi and xsd
                // declarations on the root element.
                ns.Add("", "");
                // A StreamWriter on a path creates or truncates the file, so each save replaces
                // the previous one whole.
                using (StreamWriter writer = new StreamWriter(path))
                {
                    XmlWriterSettings settings = new XmlWriterSettings()
                    {
                        Indent = true,
                        IndentChars = "    ",
                        NewLineOnAttributes = false,
                        OmitXmlDeclaration = true,
                    };
                    XmlWriter xmlWriter = XmlWriter.Create(writer, settings);
                    serializer.Serialize(xmlWriter, saveData, ns);
                    // Closing the XmlWriter flushes it before the using block disposes the stream.
                    xmlWriter.Close();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex); //prints the error in logfile
                ModConsole.Error(modName + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// T only picks the serializer type; the result comes back through an as cast to SaveData.
        /// Fields absent from the file keep their initializer values, because the serializer
        /// constructs the object before filling it.
        /// </summary>
        public static SaveData ReadFile<T>()
        {
            try
            {
                if (File.Exists(path))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    using (StreamReader stream = new StreamReader(path))
                    {
                        XmlReader reader = XmlReader.Create(stream);
                        return serializer.Deserialize(reader) as SaveData;
                    }
                }
                else
                {
                    return new SaveData();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex); //prints the error in logfile
                ModConsole.Error(modName + ": " + ex.ToString());
                return new SaveData();
            }
        }

    }
}
