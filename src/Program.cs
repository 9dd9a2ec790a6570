/*
 * Startup code. It ensures the Texsender application data folder exists, sets the settings and
 * registration file paths, and loads settings. When no current account is set, it creates a
 * default Cache account, makes it current and saves it before showing FrmMain. RegData holds the
 * registration fields and reads and writes them as XML.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using Krypton.Toolkit;
using ScraperCore;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml.Serialization;

namespace TgContactMarket
{
	internal static class Program
	{
        /// <summary>
        /// Web messaging client address, used when a bot is started for sign-in.
        /// </summary>
        public static readonly string _url = ConfigurationManager.AppSettings["WebClientUrl"];
        public static string SettingsFileName;
        public static Settings AppSettings;
        public static string RegDataFileName;
        public static RegData AppRegData;
        public static bool IsDemoVersion = true;
        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main()
		{
            string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Texsender");
            Directory.CreateDirectory(AppFolder);
            SettingsFileName = $"{AppFolder}\\settings.cfg";
            RegDataFileName = $"{AppFolder}\\reg.dat";

            AppSettings = Settings.Load(SettingsFileName);

            // The default account is added only when CurrentAccountName is empty, so its folder
            // and entry exist before any form reads the settings.
            if (string.IsNullOrEmpty(AppSettings.CurrentAccountName))
            {
                var NewAccountName = "Cache";
                var path = Path.Combine(AppFolder, NewAccountName);
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                AppSettings.Accounts.Add(new Account { Name = NewAccountName, Path = path });
                AppSettings.CurrentAccountName = NewAccountName;
                AppSettings.CurrentAccountPath = path;
                AppSettings.Save(SettingsFileName);
            }


            // The DPI call is made only on Windows, when its major version is 6 or higher.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && 6 <= Environment.OSVersion.Version.Major)
                SetProcessDPIAware();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FrmMain());
		}
	}

public class RegData
	{
		public string RegEmail;

		public string RegCode;

		public string RegPCName;

		/// <summary>
		/// Serializes the public fields to FName. Any exception gives false instead of being
		/// thrown.
		/// </summary>
		public bool Save(string FName)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(RegData));
			try
			{
				StreamWriter streamWriter = new StreamWriter(FName);
				xmlSerializer.Serialize(streamWriter, this);
				streamWriter.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Any failure, such as a missing or unreadable file, gives a new RegData with null fields,
		/// so this never returns null.
		/// </summary>
		public static RegData Load(string FName)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(RegData));
			try
			{
				StreamReader streamReader = new StreamReader(FName);
				RegData result = (RegData)xmlSerializer.Deserialize(streamReader);
				streamReader.Close();
				return result;
			}
			catch
			{
			}
			return new RegData();
		}
	}
}
