// Stand-in for the ElredorEPLibrary configuration manager, which can't be had here: it reads
// the passwords from EPBatchFacility.xml, each as <Password key="..." user="...">password</Password>.
using System;
using System.Xml;

namespace ElredorEPLibrary
{
    public class ConfigurationManager
    {
        public static ConfigurationManager Instance { get; } = new ConfigurationManager();

        private readonly XmlDocument document = new XmlDocument();

        private ConfigurationManager()
        {
        }

        public void Initialize(string configurationPath)
        {
            document.Load(configurationPath);
        }

        public string PasswordForKey(string key, string user)
        {
            foreach (XmlElement password in document.GetElementsByTagName("Password"))
            {
                if (password.GetAttribute("key") == key && password.GetAttribute("user") == user)
                {
                    return password.InnerText;
                }
            }
            throw new ArgumentException("No password for key " + key);
        }
    }
}
