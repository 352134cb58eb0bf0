using FtData;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Trough.Tests
{
    /// <summary>
    /// Points the data layer at a SQLite file in a new temp folder.
    /// </summary>
    public static class TempDatabase
    {
        public static string Use()
        {
            string dir = Path.Combine(Path.GetTempPath(), "trough-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            DataManager.Filename = Path.Combine(dir, "ft.db");
            DataManager.ConnectString = "Data Source = " + DataManager.Filename + "; Version=3;";
            return DataManager.Filename;
        }
    }
}
