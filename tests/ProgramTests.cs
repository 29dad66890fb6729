/*
 * Runs Program.Main against small project files and checks the console text, ExtendedOutput.txt in
 * the temp folder, and the blocks left in the static gvResults.ResultBlocks list. Each test builds
 * a project in the stub's line format through Project, or uses Sample.txt from the test output
 * folder, then calls Run. Run clears ResultBlocks and captures Console.Out for one call. Tests
 * that write the file first point TMPDIR at a fresh folder, so earlier runs leave no file behind.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// gvResults.ResultBlocks and the console are static, so the tests don't run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SciaEngineer.OpenApi.SEN22_0.Tests
{
    public class ProgramTests
    {
        private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "Sample.txt");

        private static string Run(params string[] args)
        {
            // Without this, blocks from an earlier run would remain and break the Single and Count
            // checks.
            gvResults.ResultBlocks.Clear();
            var screen = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(screen);
            // The finally restores the real console even when Main throws, so later tests still
            // write to it.
            try { Program.Main(args); }
            finally { Console.SetOut(old); }
            return screen.ToString();
        }

        private static string Project(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private static string NewTempFolder()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Path.GetTempPath reads TMPDIR on Linux and macOS, so Program.SenTempFolder, and with
            // it the ExtendedOutput.txt location, follows this folder from now on.
            System.Environment.SetEnvironmentVariable("TMPDIR", dir);
            return dir;
        }

        /// <summary>
        /// Gives one string per line of every block. For point and bar rows MinMax is empty, which
        /// leaves the double space seen in the expected strings.
        /// </summary>
        private static string[] Rows() =>
            gvResults.ResultBlocks.SelectMany(b => b.Lines).Select(l => $"{l.ElemName} {l.CaseName} {l.MinMax} {l.Pos} {string.Join(" ", l.Vals)}").ToArray();

        private static string Block(string loadcase, string elem, string text) =>
            $"\n======================\n---  Results for case < {loadcase} > - elem < {elem} >\n======================\n{text}\n\n";

        [Fact]
        public void Default_prints_the_host_text_case_by_case_then_element_by_element()
        {
            string p = Project("StructuralLoadCase LC1\nStructuralLoadCase LC2\nStructuralLoadCombination CO1\nStructuralCurveMember B1\nStructuralCurveMember B2\n"
                + "Result LC1 B1 PIN_FORCE_AT_END 1 N dx\n0 : 1 0\nResult LC1 B2 PIN_FORCE_AT_END 1 N dx\n0 : 2 0\n"
                + "Result LC2 B1 PIN_FORCE_AT_END 1 N dx\n0 : 3 0\nResult LC2 B2 PIN_FORCE_AT_END 1 N dx\n0 : 4 0\n");

            // Blocks come case by case, and element by element within each case. CO1 holds no
            // results and gives no block.
            Assert.Equal(Block("LC1", "B1", "N dx\n1 0") + Block("LC1", "B2", "N dx\n2 0") + Block("LC2", "B1", "N dx\n3 0") + Block("LC2", "B2", "N dx\n4 0"),
                Run(p, "Default", "Screen", "Elem_1D", "InternalForces", "Loadcase"));
            Assert.Equal(4, gvResults.ResultBlocks.Count);
        }

        [Fact]
        public void Extended_prints_a_scaled_fixed_width_table_with_locations()
        {
            Assert.Equal(Block("LC1", "B1", "  Elem             N            Vy            Vz            Mx            My            Mz   Location\n"
                + "     0         -1.25          0.03          0.30          0.00          0.00          0.00   (0.000)\n"
                + "     1         -1.25          0.03         -0.30          0.00          4.50          0.00   (3.000)"),
                Run(Sample, "Extended", "Screen", "Elem_1D", "InternalForces", "Loadcase"));

            string p = Project("StructuralLoadCase LC1\nStructuralCurveMember B1\nResult LC1 B1 DISPLACEMENT_LINEAR_REACT 1 ux uz dx\n1.5 : 0.0042 1e21 7\n");
            // Worked row: ux 0.0042 prints as 4.200, uz 1e21 prints as N/A, dx gets no column, and
            // position 1.5 becomes the location (1.500).
            Assert.Contains("  Elem            ux            uz   Location\n     0         4.200           N/A   (1.500)\n",
                Run(p, "Extended", "Screen", "Elem_1D", "Deformations", "Loadcase"));

            p = Project("StructuralLoadCase LC1\nStructuralSurfaceMember S1\nResult LC1 S1 S 2 mx\n0 0 0 : 10000 20000\n");
            // Two layers: the first value, 10000, prints as 1.00 under "layer Max mx", and the
            // second, 20000, prints as 2.00 under "layer Min mx".
            Assert.EndsWith("layer Max mx\n  Elem            mx   Location\n     0          1.00   (0.000,0.000,0.000)\n"
                + "layer Min mx\n  Elem            mx   Location\n     0          2.00   (0.000,0.000,0.000)\n\n",
                Run(p, "Extended", "Screen", "Elem_2D", "InternalForces", "Loadcase"));
        }

        [Fact]
        public void Txt_file_appends_to_ExtendedOutput_and_echoes_it()
        {
            string dir = NewTempFolder();
            string first = Run(Sample, "Default", "Txt_file", "Elem_0D", "InternalForces", "Loadcase");
            string second = Run(Sample, "Default", "Txt_file", "Elem_0D", "InternalForces", "Loadcase");

            Assert.Equal(Block("LC1", "Sn1", "Rx Ry Rz\n0 0 125000"), first);
            // Both identical runs end up in the file back to back, so Txt_file appends, and each
            // run's text is also echoed to the console.
            Assert.Equal(first + second, File.ReadAllText(Path.Combine(dir, "ExtendedOutput.txt")));
        }

        [Fact]
        public void ResultBlocks_keep_value_names_rows_layers_and_positions()
        {
            string p = Project("StructuralLoadCase LC1\nStructuralPointSupport Sn1\nStructuralCurveMember B1\nStructuralSurfaceMember S1\n"
                + "Result LC1 S1 S 2 mx my\n1.25 0 3.5 : 10 20 11 21\n2 1 0 : 30 40 31 41\n"
                + "Result LC1 B1 PIN_FORCE_AT_END 1 N dx\n3 : 5 1\nResult LC1 Sn1 REACTION 1 Rx Rz\n : 6 7\n");

            Run(p, "Default", "Screen", "Elem_2D", "InternalForces", "Loadcase");
            Assert.Equal(new[] { "mx", "my" }, Assert.Single(gvResults.ResultBlocks).Header.ValsHeaders);
            // Each surface row gives one line per layer, with all Max lines before all Min lines
            // and the three position numbers shown to three decimals.
            Assert.Equal(new[] { "S1 LC1 Max mx (1.250,0.000,3.500) 10 20", "S1 LC1 Max mx (2.000,1.000,0.000) 30 40", "S1 LC1 Min mx (1.250,0.000,3.500) 11 21", "S1 LC1 Min mx (2.000,1.000,0.000) 31 41" }, Rows());

            Run(p, "Default", "Screen", "Elem_1D", "InternalForces", "Loadcase");
            Assert.Equal(new[] { "N" }, Assert.Single(gvResults.ResultBlocks).Header.ValsHeaders);
            // Only N is kept: the dx value 1 is dropped, and the location comes from the row
            // position 3.
            Assert.Equal(new[] { "B1 LC1  (3.000) 5" }, Rows());

            Run(p, "Default", "Screen", "Elem_0D", "InternalForces", "Loadcase");
            // The support row has no position, so its location prints as N/A, and both values are
            // kept.
            Assert.Equal(new[] { "Sn1 LC1  (N/A) 6 7" }, Rows());
        }

        [Fact]
        public void Combination_reads_the_combination_results_of_supports_and_plates()
        {
            Assert.Equal(Block("CO1", "Sn1", "Rx Ry Rz\n0 0 168750"), Run(Sample, "Default", "Screen", "Elem_0D", "InternalForces", "Combination"));
            Assert.Contains("     1         5.400         0.000       -15.930   (3.750,0.000,3.500)\n",
                Run(Sample, "Extended", "Screen", "Elem_2D", "Deformations", "Combination"));
        }

        [Fact]
        public void A_project_without_results_prints_writes_and_keeps_nothing()
        {
            string dir = NewTempFolder();
            string p = Project("StructuralLoadCase LC1\nStructuralCurveMember B1\n");

            // InitializeResultsAPI returns null here, and the run ends quietly: no text, no file,
            // no block and no exception.
            Assert.Equal("", Run(p, "Extended", "Txt_file", "Elem_1D", "InternalForces", "Loadcase"));
            Assert.False(File.Exists(Path.Combine(dir, "ExtendedOutput.txt")));
            Assert.Empty(gvResults.ResultBlocks);
        }

        [Fact]
        public void Fewer_than_six_arguments_print_the_usage()
        {
            Assert.StartsWith("Usage: <calculated project file> <OutputContent>", Run(Sample, "Default"));
        }
    }
}
