using System;
using System.IO;
using System.Xml.Serialization;

namespace lynx.TalroDor
{
    /// <summary>
    ///     Settings of the program, kept in a file beside it
    /// </summary>
    public class ConfigManager
    {
        private static readonly string m_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

        private static ConfigManager m_instance = null;

        /// <summary>
        ///     Filter on the app names
        /// </summary>
        public string Filter { get; set; } = "lynx";

        /// <summary>
        ///     The settings, loaded from the file on the first read
        /// </summary>
        public static ConfigManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new ConfigManager();
                    if (File.Exists(m_path))
                    {
                        using (FileStream stream = File.OpenRead(m_path))
                        {
                            m_instance = (ConfigManager)new XmlSerializer(typeof(ConfigManager)).Deserialize(stream);
                        }
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        ///     Writes the settings to the file
        /// </summary>
        public void Save()
        {
            using (FileStream stream = File.Create(m_path))
            {
                new XmlSerializer(typeof(ConfigManager)).Serialize(stream, this);
            }
        }
    }
}
