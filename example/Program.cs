/*
 * Loads the shared configuration, prints each setting, and writes the configuration back only when
 * arguments are given. Prepare runs before LoadFromFile, but its result is only printed, so
 * loading goes ahead even when it reports false.
 */
using System;
using BirdcallConfig;

namespace BirdcallConfigExample
{
    /// <summary>
    /// Does the larger program's part: loads the config at start-up and saves it at exit.
    /// Usage: [user-name] [csv-file ...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool prepared = AppConfig.Prepare();
            AppConfig config = AppConfig.LoadFromFile();

            Console.WriteLine("Config file: " + AppConfig.GetAppConfigFileName());
            Console.WriteLine("Prepare returned: " + prepared);
            Console.WriteLine("CurrentCSV: " + config.CurrentCSV);
            Console.WriteLine("CSV_List: " + string.Join(", ", config.CSV_List));
            Console.WriteLine("LastWorkspacePath: " + config.LastWorkspacePath);
            Console.WriteLine("GlobalCachePath: " + config.GlobalCachePath);
            Console.WriteLine("GlobalCacheSizeMb: " + config.GlobalCacheSizeMb);
            Console.WriteLine("UserName: " + config.UserName);
            Console.WriteLine("OperatorOption: " + config.OperatorOption);
            Console.WriteLine("ReviewerOption: " + config.ReviewerOption);

            // With no arguments nothing is changed and SaveToFile is never called.
            if (args.Length > 0)
            {
                config.UserName = args[0];
                // Arguments after the first are appended in order and each one overwrites
                // CurrentCSV. For arguments "x a.csv b.csv" the list gains a.csv then b.csv, and
                // CurrentCSV ends as b.csv.
                for (int i = 1; i < args.Length; i++)
                {
                    config.CSV_List.Add(args[i]);
                    config.CurrentCSV = args[i];
                }
                Console.WriteLine("SaveToFile returned: " + config.SaveToFile());
            }
        }
    }
}
