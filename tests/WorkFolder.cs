using System;
using System.IO;
using Xunit;

// The program reads instance files and writes results.txt in the working directory, which the
// tests change: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CG_DBAP.Tests
{
    /// <summary>
    /// A folder of a test's own, holding instance3.txt, made the working directory until disposed.
    /// </summary>
    sealed class WorkFolder : IDisposable
    {
        // The instance that ships with the program; its best two-event schedule costs 121.
        public static readonly string Shipped = File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "instance3.txt"));

        // Its best two-event schedule, the only one that costs 15: vessel 0 at position 0 and
        // vessel 1 at 3 in event 0, vessel 2 at 0 and vessel 3 at 4 in event 1.
        public const string Small = "6\n4\n3 2 0 4 0\n3 3 1 5 3\n2 2 2 6 0\n2 1 3 6 4\n";

        public readonly string Path;
        readonly string previous = Directory.GetCurrentDirectory();

        public WorkFolder(string instance)
        {
            Path = Directory.CreateTempSubdirectory("cg_dbap_").FullName;
            File.WriteAllText(System.IO.Path.Combine(Path, "instance3.txt"), instance);
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Path, true);
        }

        /// <summary>Reads instance3.txt as Program.Main does.</summary>
        public static SetInstance Read()
        {
            SetInstance instance = new SetInstance();
            instance.SetPoints(2);
            return instance;
        }

        /// <summary>Builds the column generation on an instance as manage does.</summary>
        public static ALG NewAlg(SetInstance s)
        {
            return new ALG(s.noRectangles, s.noSection, s.unitE, s.Height, s.Width, s.F, s.D, s.A, s.Des, s.BigM1);
        }
    }
}
