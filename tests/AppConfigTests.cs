/*
 * Checks the configuration class with xunit: its defaults, its folder layout, the save and load
 * round trip, the fallbacks for empty values, its handling of missing, malformed or DTD-bearing
 * files, and property copying. The constructor points XDG_CONFIG_HOME at a new temporary folder
 * and Dispose deletes it, so every path the class derives lands under AppFolder inside that
 * folder.
 */
using System;
using System.IO;
using BirdcallConfig;
using Xunit;

namespace BirdcallConfig.Tests
{
    /// <summary>
    /// Every test here gets its own ApplicationData folder and a fresh Instance. They stay in one
    /// class, so xunit never runs them at once against the shared Instance and environment.
    /// </summary>
    public class AppConfigTests : IDisposable
    {
        private readonly string _appData;

        public AppConfigTests()
        {
            _appData = Path.Combine(Path.GetTempPath(), "birdcall-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_appData);
            // This is set before the fresh AppConfig below is built, so that object's default
            // cache path, which NewConfigHasDefaults expects under AppFolder, comes from this
            // test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
            // Copying a fresh object's values into Instance clears whatever an earlier test
            // loaded. The theory below relies on this when it expects defaults after a failed
            // load.
            AppConfig.CopyPropertyValues(new AppConfig(), AppConfig.Instance);
        }

        public void Dispose()
        {
            Directory.Delete(_appData, true);
        }

        /// <summary>
        /// The expected application folder; the config, cache and errors folders sit directly below
        /// it.
        /// </summary>
        private string AppFolder => Path.Combine(_appData, "alrodor", "birdcall");

        private void WriteConfig(string xml)
        {
            Directory.CreateDirectory(AppConfig.GetAppConfigPath());
            File.WriteAllText(AppConfig.GetAppConfigFileName(), xml);
        }

        [Fact]
        public void NewConfigHasDefaults()
        {
            var config = new AppConfig();

            Assert.Null(config.CurrentCSV);
            Assert.Empty(config.CSV_List);
            Assert.Equal(AppConfig.DefaultWorkspacePath(), config.LastWorkspacePath);
            Assert.Equal(Path.Combine(AppFolder, "cache"), config.GlobalCachePath);
            Assert.Equal(1000, config.GlobalCacheSizeMb);
            Assert.Null(config.UserName);
            Assert.Equal(UserNameOptionE.eNone, config.OperatorOption);
            Assert.Equal(UserNameOptionE.eNone, config.ReviewerOption);
        }

        [Fact]
        public void PathsLieUnderAppDataAndPrepareMakesTheFolders()
        {
            Assert.Equal(Path.Combine(AppFolder, "config", "config.xml"), AppConfig.GetAppConfigFileName());
            Assert.Equal(Path.Combine(AppFolder, "cache"), AppConfig.DefaultCachePath());
            Assert.Equal(Path.Combine(AppFolder, "errors"), AppConfig.DefaultErrorReportPath());

            Assert.True(AppConfig.Prepare());
            Assert.True(Directory.Exists(AppConfig.GetAppConfigPath()));
            Assert.True(Directory.Exists(AppConfig.DefaultCachePath()));
            // Folders that are already there are no failure.
            Assert.True(AppConfig.Prepare());
        }

        [Fact]
        public void PrepareReturnsFalseWhenTheFoldersCannotBeMade()
        {
            // A plain file takes the name of the first folder on the path, so no directory can be
            // made beneath it, and Prepare must report false.
            File.WriteAllText(Path.Combine(_appData, "alrodor"), "");

            Assert.False(AppConfig.Prepare());
        }

        [Fact]
        public void SavedSettingsLoadBackIntoInstance()
        {
            Assert.True(AppConfig.Prepare());
            var config = new AppConfig();
            config.CurrentCSV = "b.csv";
            config.CSV_List.Add("a.csv");
            config.CSV_List.Add("b.csv");
            config.LastWorkspacePath = "/work/space";
            config.GlobalCachePath = Path.Combine(_appData, "mycache");
            config.GlobalCacheSizeMb = 250;
            config.UserName = "alice";
            config.OperatorOption = UserNameOptionE.eDefault;
            config.ReviewerOption = UserNameOptionE.eOverwrite;
            Assert.True(config.SaveToFile());

            AppConfig loaded = AppConfig.LoadFromFile();

            // LoadFromFile must hand back the shared Instance itself, so loaded values land in
            // Instance rather than in a separate object.
            Assert.Same(AppConfig.Instance, loaded);
            Assert.Equal("b.csv", loaded.CurrentCSV);
            Assert.Equal(new[] { "a.csv", "b.csv" }, loaded.CSV_List);
            Assert.Equal("/work/space", loaded.LastWorkspacePath);
            Assert.Equal(config.GlobalCachePath, loaded.GlobalCachePath);
            Assert.Equal(250, loaded.GlobalCacheSizeMb);
            Assert.Equal("alice", loaded.UserName);
            Assert.Equal(UserNameOptionE.eDefault, loaded.OperatorOption);
            Assert.Equal(UserNameOptionE.eOverwrite, loaded.ReviewerOption);
            // The file must hold enum values by name, not by number.
            Assert.Contains("<ReviewerOption>eOverwrite</ReviewerOption>", File.ReadAllText(AppConfig.GetAppConfigFileName()));
        }

        [Fact]
        public void SaveToFileReturnsFalseWithoutTheConfigFolder()
        {
            // Prepare is not called here, so the config folder does not exist yet; saving must
            // report false and leave no file.
            Assert.False(new AppConfig().SaveToFile());
            Assert.False(File.Exists(AppConfig.GetAppConfigFileName()));
        }

        [Fact]
        public void LoadFromFileFallsBackForAnEmptyCachePathAndSize()
        {
            // On load, an empty GlobalCachePath must become a .cache folder beside config.xml, and
            // that folder must be created. A size of 0 must become 1024, which differs from the
            // constructor's default of 1000.
            WriteConfig("<AppConfig><GlobalCachePath /><GlobalCacheSizeMb>0</GlobalCacheSizeMb><UserName>bob</UserName></AppConfig>");

            AppConfig loaded = AppConfig.LoadFromFile();

            Assert.Equal("bob", loaded.UserName);
            Assert.Equal(Path.Combine(AppFolder, "config", ".cache"), loaded.GlobalCachePath);
            Assert.True(Directory.Exists(loaded.GlobalCachePath));
            Assert.Equal(1024, loaded.GlobalCacheSizeMb);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<AppConfig><GlobalCacheSizeMb>5</GlobalCacheSizeMb><UserName>eve</UserName>")]
        [InlineData("<!DOCTYPE AppConfig [<!ENTITY who \"eve\">]><AppConfig><GlobalCacheSizeMb>5</GlobalCacheSizeMb><UserName>&who;</UserName></AppConfig>")]
        public void LoadFromFileLeavesInstanceForAMissingBadOrDtdFile(string xml)
        {
            // Null covers a missing file; the other two cases are an unclosed root element and a
            // DTD declaring an entity. Every case must leave the defaults, so UserName stays null
            // rather than eve and the size stays 1000 rather than 5.
            if (xml != null)
            {
                WriteConfig(xml);
            }

            AppConfig loaded = AppConfig.LoadFromFile();

            Assert.Same(AppConfig.Instance, loaded);
            Assert.Null(loaded.UserName);
            Assert.Equal(1000, loaded.GlobalCacheSizeMb);
            Assert.Equal(AppConfig.DefaultCachePath(), loaded.GlobalCachePath);
            Assert.Empty(loaded.CSV_List);
        }

        [Fact]
        public void CopyPropertyValuesCopiesPublicPropertiesAndRefusesNull()
        {
            var from = new AppConfig();
            from.UserName = "carol";
            from.GlobalCacheSizeMb = 42;
            from.ReviewerOption = UserNameOptionE.eDefault;
            var to = new AppConfig();

            AppConfig.CopyPropertyValues(from, to);

            Assert.Equal("carol", to.UserName);
            Assert.Equal(42, to.GlobalCacheSizeMb);
            Assert.Equal(UserNameOptionE.eDefault, to.ReviewerOption);
            // ParamName must equal the parameter names, so renaming either parameter breaks these
            // checks.
            Assert.Equal("from", Assert.Throws<ArgumentNullException>(() => AppConfig.CopyPropertyValues(null, to)).ParamName);
            Assert.Equal("to", Assert.Throws<ArgumentNullException>(() => AppConfig.CopyPropertyValues(from, null)).ParamName);
        }
    }
}
