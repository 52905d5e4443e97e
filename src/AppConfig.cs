/*
 * Holds per-user settings, stores them as XML under the roaming application-data folder, and
 * exposes one shared instance. Prepare creates the config directory and the default cache
 * directory. LoadFromFile reads config.xml, repairs an empty cache path and a non-positive cache
 * size, then copies the loaded values onto Instance and returns Instance. SaveToFile writes
 * whichever object it is called on back to the same file. Failures in these three methods are
 * caught and reported only through their results, so after a failed load Instance keeps the
 * constructor defaults.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BirdcallConfig
{
    public enum UserNameOptionE
    {
        eNone,
        eDefault,
        eOverwrite
    };

    public class AppConfig
    {
        private const string CONFIG_FILE = "config.xml";
        /// <summary>
        /// These two constants form the two folder levels under ApplicationData that the cache,
        /// errors and config paths all share.
        /// </summary>
        private const string COMPANY_NAME = "alrodor";
        private const string PRODUCT_NAME = "birdcall";
        public string CurrentCSV { get; set; }
        public System.Collections.ObjectModel.Collection<string> CSV_List { get; set; }
        public string LastWorkspacePath { get; set; }
        public string GlobalCachePath { get; set; }
        /// <summary>
        /// The constructor sets 1000, but LoadFromFile puts 1024 in place of a loaded value of zero
        /// or less.
        /// </summary>
        public long GlobalCacheSizeMb { get; set; }
        public string UserName { get; set; }
        public UserNameOptionE OperatorOption { get; set; }
        public UserNameOptionE ReviewerOption { get; set; }

        // ユーザー設定を初期値にします
        public AppConfig()
        {
            // XmlSerializer runs this constructor before it reads any elements, so a setting
            // missing from config.xml keeps the value set here.
            CurrentCSV = null;
            CSV_List = new System.Collections.ObjectModel.Collection<string>();
            LastWorkspacePath = DefaultWorkspacePath();
            GlobalCachePath = DefaultCachePath();
            GlobalCacheSizeMb = 1000;
        }

        public static string DefaultWorkspacePath()
        {
            // Personal is the user's documents folder.
            return Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        public static string DefaultCachePath()
        {
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), COMPANY_NAME), PRODUCT_NAME), "cache");
        }

        public static string DefaultErrorReportPath()
        {
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), COMPANY_NAME), PRODUCT_NAME), "errors");
        }

        // Configファイル(Xml)が配置されるディレクトリ(config)のフルパスを取得する
        public static string GetAppConfigPath()
        {
            // Gives ApplicationData, then the company folder, then the product folder, then
            // config; config.xml sits inside it.
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), COMPANY_NAME), PRODUCT_NAME), "config");
        }

        public static string GetAppConfigFileName()
        {
            return Path.Combine(GetAppConfigPath(), CONFIG_FILE);
        }

        /// <summary>
        /// Creates only the config directory and DefaultCachePath. A different cache path read from
        /// the file is created later by LoadFromFile. Returns false if either creation throws.
        /// </summary>
        public static bool Prepare()
        {
            bool ret = false;

            try
            {
                if (!Directory.Exists(GetAppConfigPath()))
                {
                    Directory.CreateDirectory(GetAppConfigPath());
                }
                if (!Directory.Exists(DefaultCachePath()))
                {
                    Directory.CreateDirectory(DefaultCachePath());
                }
                ret = true;
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        // アプリケーションの起動時にAppData\roaming\birdcall\configのコンフィグ情報(config.xml)を読み込む
        public static AppConfig LoadFromFile()
        {
            string fileName = GetAppConfigFileName();
            AppConfig ret = null;
            TextReader reader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AppConfig));
                XmlReaderSettings settings = new XmlReaderSettings();
                // With DTDs prohibited and no resolver, a file that contains a DTD throws. The
                // catch below handles it, so the defaults stay in place.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (reader = new StreamReader(fileName))
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    ret = (AppConfig)serializer.Deserialize(xmlReader);
                    if (ret != null)
                    {
                        // The fallback is a .cache folder inside the config directory, not
                        // DefaultCachePath.
                        if (ret.GlobalCachePath == null || ret.GlobalCachePath == "")
                        {
                            ret.GlobalCachePath = Path.Combine(GetAppConfigPath(), ".cache");
                        }
                        if (!Directory.Exists(ret.GlobalCachePath))
                        {
                            Directory.CreateDirectory(ret.GlobalCachePath);
                        }
                        // For example, 0 or -5 becomes 1024, and 500 stays 500.
                        if (ret.GlobalCacheSizeMb <= 0)
                        {
                            ret.GlobalCacheSizeMb = 1024;
                        }
                    }
                }
            }
            catch
            {
                // failed to load config from xml file.
            }
            // ret stays null when the file is missing or cannot be parsed. Instance is then left
            // as it was and is still returned.
            if (ret != null)
            {
                // Values are copied into the existing Instance rather than replacing it, so
                // references taken before loading see the loaded values. Reference values such as
                // CSV_List are assigned, not cloned.
                CopyPropertyValues(ret, AppConfig.Instance);
            }
            return Instance;
        }

        // アプリケーション終了時にAppData\roaming\birdcall\configのコンフィグ情報(config.xml)を記録する
        public bool SaveToFile()
        {
            string fileName = GetAppConfigFileName();
            bool ret = false;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AppConfig));

                // StreamWriter replaces any existing file. It throws if the config directory does
                // not exist, and SaveToFile then returns false, so Prepare is needed first.
                var writer = new StreamWriter(fileName);
                serializer.Serialize(writer, this);
                writer.Close();
                ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        // 値渡しのプロパティを複製する
        public static void CopyPropertyValues(object from, object to)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from", "from is null.");
            }
            if (to == null)
            {
                throw new ArgumentNullException("to", "to is null.");
            }

            var fromType = from.GetType();
            var toType = to.GetType();

            var targets = new System.Collections.Generic.List<MemberInfo>();
            // Instance is static, so BindingFlags.Instance leaves it out of both member lists and
            // it is never copied.
            targets.AddRange(toType.GetMembers(BindingFlags.Instance | BindingFlags.Public));

            MemberInfo[] fromTargets = fromType.GetMembers(BindingFlags.Instance | BindingFlags.Public);

            foreach (var fromMember in fromTargets)
            {
                // Methods, constructors and events are skipped, so only data members are copied.
                if (fromMember.MemberType == MemberTypes.Property || fromMember.MemberType == MemberTypes.Field)
                {
                    // Matches by exact, case-sensitive name, and a field may feed a property or
                    // the other way round. A value of a type the target cannot take, or a target
                    // with no setter, makes SetValue throw out of this method.
                    var toMember = targets.Where(temp =>
                        temp.Name.Equals(fromMember.Name)
                        && (temp.MemberType == MemberTypes.Field || temp.MemberType == MemberTypes.Property)
                    ).FirstOrDefault();
                    if (toMember != null)
                    {
                        // fromのフィールドの値をtoのフィールドにコピーする
                        object value = null;
                        if (fromMember.MemberType == MemberTypes.Property)
                        {
                            value = ((PropertyInfo)fromMember).GetValue(from, null);
                        }
                        else
                        {
                            value = ((FieldInfo)fromMember).GetValue(from);
                        }
                        if (toMember.MemberType == MemberTypes.Property)
                        {
                            ((PropertyInfo)toMember).SetValue(to, value, null);
                        }
                        else
                        {
                            ((FieldInfo)toMember).SetValue(to, value);
                        }
                    }
                }
            } // end of loop MemberInfo
        }

        [XmlIgnore]
        private static AppConfig _instance = new AppConfig();
        [XmlIgnore]
        public static AppConfig Instance => _instance;
    }

}
