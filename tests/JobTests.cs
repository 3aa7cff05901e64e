/*
 * Runs the instance reader, the column generation, the branch-and-price search and the built
 * program, each test inside a WorkFolder. That folder writes instance3.txt into a fresh temporary
 * directory and makes it the working directory, so the code under test reads that file and writes
 * results.txt there. The reader tests check parsed fields, and the ALG tests call initiate and
 * then drive children through updatedelta and childinitiate. The manage tests check the final cost
 * and that each vessel gets exactly one placement, and the program test parses the output of a
 * separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace CG_DBAP.Tests
{
    public class SetInstanceTests
    {
        [Fact]
        public void SetPointsReadsInstanceThree()
        {
            // WorkFolder.Shipped is the instance3.txt copied beside the test assembly, so every
            // expected value below follows that file; editing it breaks this test.
            using (new WorkFolder(WorkFolder.Shipped))
            {
                SetInstance s = WorkFolder.Read();

                Assert.Equal(6, s.noSection);
                Assert.Equal(4, s.noRectangles);
                Assert.Equal(new[] { 2, 1, 3, 2 }, s.Width);
                Assert.Equal(new[] { 2, 2, 1, 4 }, s.Height);
                Assert.Equal(new[] { 1, 4, 3, 4 }, s.A);
                Assert.Equal(new[] { 3, 7, 7, 9 }, s.D);
                Assert.Equal(new[] { 0, 3, 3, 3 }, s.Des);
                Assert.Equal(2, s.unitE);
                Assert.Equal(40, s.BigM1);
                Assert.All(s.F, f => Assert.Equal(100, f));
            }
        }

        [Fact]
        public void SetPointsThrowsOnAVesselLineShortOfFiveFields()
        {
            // The second vessel line has four numbers where the first has five, and the test pins
            // the exception type the reader raises on it.
            using (new WorkFolder("6\n2\n2 2 1 3 0\n1 2 4 7\n"))
                Assert.Throws<IndexOutOfRangeException>(() => WorkFolder.Read());
        }
    }

    public class AlgTests
    {
        [Fact]
        public void InitiateGivesTheHeuristicBoundAndTheRootRelaxation()
        {
            using (new WorkFolder(WorkFolder.Small))
            {
                // Every ALG test calls initiate first, before it reads a bound or starts a child.
                ALG alg = WorkFolder.NewAlg(WorkFolder.Read());
                alg.initiate();

                // The heuristic's schedule is the optimal one here, and the root relaxation is
                // integral, so both give the optimum.
                Assert.Equal(15, alg.getInitialUB());
                Assert.Equal(15, alg.getMPobj(), 6);
            }
        }

        [Fact]
        public void ChildHonoursEachBranchOfAFixing()
        {
            using (new WorkFolder(WorkFolder.Small))
            {
                ALG alg = WorkFolder.NewAlg(WorkFolder.Read());
                alg.initiate();
                // The 4, 6 and 2 are the vessels, positions and events of the Small instance.
                int[,,] fixings = Unfixed(4, 6, 2);

                // Vessel 0 at position 0 in event 0 is part of the only optimal schedule. With no
                // incumbent to prune against, each child's column generation runs to its end.
                alg.updatedelta(fixings, alg.getLB(), alg.getsubLB(), double.MaxValue, 0, 0, 0, 0);
                alg.childinitiate();
                Assert.True(alg.childStat);
                // The last argument to updatedelta was 0, so delta[0,0,0] stays at 0. That
                // placement is in the only schedule costing 15, so the child's objective must rise
                // above 15.
                Assert.Equal(0, alg.getMdelta()[0, 0, 0], 4);
                Assert.True(alg.getMPobj() > 15);

                // Only the last argument differs from the first call, 1 instead of 0. The child
                // keeps the placement at 1 and reaches the optimum of 15 again.
                alg.updatedelta(fixings, alg.getLB(), alg.getsubLB(), double.MaxValue, 0, 0, 0, 1);
                alg.childinitiate();
                Assert.True(alg.childStat);
                Assert.Equal(1, alg.getMdelta()[0, 0, 0], 4);
                Assert.Equal(15, alg.getMPobj(), 6);
            }
        }

        [Fact]
        public void FixingTwoVesselsToOnePlaceLeavesTheChildInfeasible()
        {
            using (new WorkFolder(WorkFolder.Small))
            {
                ALG alg = WorkFolder.NewAlg(WorkFolder.Read());
                alg.initiate();
                int[,,] fixings = Unfixed(4, 6, 2);
                // The array puts vessel 2 at position 0 in event 1, and the branch arguments 3, 0,
                // 1, 1 put vessel 3 there too, so childStat must come out false.
                fixings[2, 0, 1] = 1;

                alg.updatedelta(fixings, alg.getLB(), alg.getsubLB(), double.MaxValue, 3, 0, 1, 1);
                alg.childinitiate();

                Assert.False(alg.childStat);
            }
        }

        [Fact]
        public void InitiateRunsWithMoreThanEighteenEvents()
        {
            using (new WorkFolder("2\n2\n1 1 0 5 0\n1 1 0 5 0\n"))
            {
                SetInstance s = WorkFolder.Read();
                // unitE is set before NewAlg because NewAlg passes it to the ALG constructor by
                // value; changing it afterwards would not reach the model.
                s.unitE = 19;
                ALG alg = WorkFolder.NewAlg(s);
                alg.initiate();

                // The heuristic puts vessel 0 at position 0 in event 0 and vessel 1 after it in
                // event 1; the root relaxation shares that position between them at 2.
                Assert.Equal(3, alg.getInitialUB());
                Assert.Equal(2, alg.getMPobj(), 6);
            }
        }

        /// <summary>
        /// Every cell is set to -1, the value these tests use for a placement left free. A new int
        /// array starts at 0, so the loops must visit all vessels × sections × events cells.
        /// </summary>
        static int[,,] Unfixed(int vessels, int sections, int events)
        {
            int[,,] fixings = new int[vessels, sections, events];
            foreach (int v in Enumerable.Range(0, vessels))
                foreach (int j in Enumerable.Range(0, sections))
                    foreach (int e in Enumerable.Range(0, events))
                        fixings[v, j, e] = -1;
            return fixings;
        }
    }

    public class ManageTests
    {
        [Fact]
        public void SearchProvesTheShippedOptimum()
        {
            using (WorkFolder folder = new WorkFolder(WorkFolder.Shipped))
            {
                // Nothing is called between the constructor and getw, so the search is expected to
                // be done once manage is built.
                manage search = Solve(WorkFolder.Read());

                Assert.Equal(121, search.getw(), 6);
                double[,,] best = search.getdelta();
                foreach (int v in Enumerable.Range(0, 4))
                    Assert.Single(Placements(best, v));
                // The last line of results.txt, found in the folder WorkFolder made current, must
                // report optimality.
                Assert.Equal("Found Optimal", File.ReadAllLines(Path.Combine(folder.Path, "results.txt")).Last());
            }
        }

        [Fact]
        public void SearchKeepsTheScheduleOfAnIntegralRoot()
        {
            using (new WorkFolder(WorkFolder.Small))
            {
                manage search = Solve(WorkFolder.Read());

                Assert.Equal(15, search.getw(), 6);
                double[,,] best = search.getdelta();
                // Each vessel's placement is checked against the only cost-15 schedule given at
                // WorkFolder.Small.
                Assert.Equal(new[] { (0, 0) }, Placements(best, 0));
                Assert.Equal(new[] { (3, 0) }, Placements(best, 1));
                Assert.Equal(new[] { (0, 1) }, Placements(best, 2));
                Assert.Equal(new[] { (4, 1) }, Placements(best, 3));
            }
        }

        [Fact]
        public void SearchKeepsTheStartingScheduleWhenNothingBeatsIt()
        {
            // The heuristic's starting schedule is optimal here (19, as are three others that
            // move vessels 0 and 1 between the events), and the root relaxation only ties it.
            using (new WorkFolder("6\n4\n2 3 4 7 0\n1 1 0 3 2\n1 2 2 5 3\n3 3 3 7 3\n"))
            {
                manage search = Solve(WorkFolder.Read());

                Assert.Equal(19, search.getw(), 6);
                double[,,] best = search.getdelta();
                foreach (int v in Enumerable.Range(0, 4))
                    Assert.Single(Placements(best, v));
            }
        }

        [Fact]
        public void SearchBoundsNothingWithAHeuristicScheduleThatUsesEventsPastTheLast()
        {
            // Both heuristics put vessel 3 in a third event, at a cost of 16; no two-event
            // schedule costs less than 116.
            using (new WorkFolder("6\n4\n2 2 0 6 2\n2 2 0 6 2\n2 2 2 6 4\n1 2 4 9 3\n"))
            {
                manage search = Solve(WorkFolder.Read());

                // 116 and not 16: the search must not accept the heuristics' three-event cost as a
                // bound on two-event schedules.
                Assert.Equal(116, search.getw(), 6);
                double[,,] best = search.getdelta();
                foreach (int v in Enumerable.Range(0, 4))
                    Assert.Single(Placements(best, v));
            }
        }

        static manage Solve(SetInstance s)
        {
            // The fields go in the same order that WorkFolder.NewAlg passes them to ALG.
            return new manage(s.noRectangles, s.noSection, s.unitE, s.Height, s.Width, s.F, s.D, s.A, s.Des, s.BigM1);
        }

        // (position, event) of every assignment of the vessel set to 1.
        static (int, int)[] Placements(double[,,] delta, int vessel)
        {
            // Only values exactly equal to 1 count, so a fractional result gives a vessel no
            // placement and fails Assert.Single.
            return (from j in Enumerable.Range(0, delta.GetLength(1))
                    from e in Enumerable.Range(0, delta.GetLength(2))
                    where delta[vessel, j, e] == 1
                    select (j, e)).ToArray();
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void ProgramPrintsTheBestScheduleOfInstanceThree()
        {
            using (WorkFolder folder = new WorkFolder(WorkFolder.Shipped))
            {
                // dotnet runs the built assembly with the temporary folder as its working
                // directory, so the program reads this test's instance3.txt.
                ProcessStartInfo start = new ProcessStartInfo("dotnet")
                {
                    WorkingDirectory = folder.Path,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                start.ArgumentList.Add(typeof(Program).Assembly.Location);
                using (Process program = Process.Start(start))
                {
                    // Closing standard input right away gives the program end of input, so it
                    // cannot wait on the console.
                    program.StandardInput.Close();
                    // Output is read to its end before WaitForExit, so a full pipe cannot stall
                    // the child while the test waits. Trim removes the carriage return that a CRLF
                    // line ending leaves after the split.
                    string[] lines = program.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).ToArray();
                    program.WaitForExit();

                    Assert.Equal(0, program.ExitCode);
                    // Four delta lines ending in =1 means one placement per vessel of the shipped
                    // instance. The Height line must carry 121, the cost the manage test checks.
                    Assert.Equal(4, lines.Count(l => l.StartsWith("delta") && l.EndsWith("=1")));
                    string height = lines.Single(l => l.StartsWith("Height="));
                    Assert.Equal(121, double.Parse(height.Substring("Height=".Length)), 6);
                    Assert.Contains(lines, l => l.StartsWith("LB="));
                }
            }
        }
    }
}
