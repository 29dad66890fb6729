/*
 * Command-line entry point: with at least six arguments it opens the project named by the first
 * and hands its analysis model, with five options parsed from the rest, to
 * gvResults.OutputResults.
 */
using System;
using System.IO;
using SCIA.OpenAPI;

namespace SciaEngineer.OpenApi.SEN22_0
{
    public static class Program
    {
        /// <summary>
        /// This machine's temp folder (TMPDIR, else /tmp). ExtendedOutput.txt is written there.
        /// </summary>
        public static string SenTempFolder => Path.GetTempPath();

        public static void Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.WriteLine("Usage: <calculated project file> <OutputContent> <OutputLocation> <ResultsFor> <ResultsType> <ResultsCase>");
                return;
            }
            EsaProject proj = new SCIA.OpenAPI.Environment().OpenProject(args[0]);
            // Enum.Parse is case-sensitive here and throws on an option name that matches no
            // member.
            gvResults.OutputResults(proj, proj.AnalysisModel, Enum.Parse<OutputContent>(args[1]), Enum.Parse<OutputLocation>(args[2]),
                Enum.Parse<ResultsFor>(args[3]), Enum.Parse<ResultsType>(args[4]), Enum.Parse<ResultsCase>(args[5]));
        }
    }
}
