/*
 * Program settings: the accounts and the current one, read and written as XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ScraperCore
{
    public class Account
    {
        public string Name { get; set; }

        /// <summary>
        /// The account's folder, which is also its browser profile.
        /// </summary>
        public string Path { get; set; }
    }

    public class Settings
    {
        public List<Account> Accounts { get; set; } = new List<Account>();

        public string CurrentAccountName { get; set; }

        public string CurrentAccountPath { get; set; }

        /// <summary>
        /// Serializes the settings to FName.
        /// </summary>
        public void Save(string FName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
            using (StreamWriter streamWriter = new StreamWriter(FName))
            {
                xmlSerializer.Serialize(streamWriter, this);
            }
        }

        /// <summary>
        /// A missing or unreadable file gives new empty settings.
        /// </summary>
        public static Settings Load(string FName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
            try
            {
                using (StreamReader streamReader = new StreamReader(FName))
                {
                    return (Settings)xmlSerializer.Deserialize(streamReader);
                }
            }
            catch
            {
            }
            return new Settings();
        }
    }
}
