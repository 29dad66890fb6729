/*
 * Reads analysis results from a SCIA Engineer project through its results API, prints them and
 * also collects them as tables. OutputResults uses resultsFor, resultsType and resultsCase to pick
 * the model objects and the kind of result, and fills one ResultKey. It then pairs every load case
 * or combination with every chosen element. For each pair, OutputWriter prints a text block and
 * ReadResults appends a ResultBlock to the static ResultBlocks list. Each pair's result is loaded
 * twice, once per helper, with the same key.
 */
using System;
using System.IO;
using System.Text;
using SCIA.OpenAPI;
using ModelExchanger.AnalysisDataModel;
using ModelExchanger.AnalysisDataModel.Models;
using ModelExchanger.AnalysisDataModel.StructuralElements;
using System.Linq;
using ModelExchanger.AnalysisDataModel.Loads;
using System.Collections.Generic;
using SCIA.OpenAPI.Results;

namespace SciaEngineer.OpenApi.SEN22_0
{
    /// <summary>
    /// Holds no state but the public ResultBlocks list, which every OutputResults call appends to.
    /// </summary>
    public static class gvResults
    {
        public static void OutputResults(EsaProject proj, AnalysisModel model, OutputContent outputContent, OutputLocation outputLocation, ResultsFor resultsFor, ResultsType resultsType, ResultsCase resultsCase)
        {
            ResultsAPI Rapi = proj.Model.InitializeResultsAPI();

            // check for no results available
            if (Rapi == null) { return; }

            // One key object serves the whole run: the switches below fix its element and result
            // fields, and the loops later overwrite CaseId and EntityName before each load.
            ResultKey Res_Key = new ResultKey();
            IReadOnlyList<IAnalysisObject> ResultEntities;
            switch (resultsFor)
            {
                // Point supports ignore resultsType and always ask for reactions in global
                // coordinates.
                case ResultsFor.Elem_0D:
                    ResultEntities = model.OfType<StructuralPointSupport>().ToList();
                    Res_Key.EntityType = Results64Enums.eDsElementType.NODE;
                    Res_Key.Dimension = Results64Enums.eDimension.POINT_2D;
                    Res_Key.ResultType = Results64Enums.eResultType.REACTION;
                    Res_Key.CoordSystem = Results64Enums.eCoordSystem.GLOBAL;
                    break;
                case ResultsFor.Elem_1D:
                // Any resultsFor value not listed falls here, so it is treated as bars.
                default:
                    ResultEntities = model.OfType<StructuralCurveMember>().ToList();
                    Res_Key.EntityType = Results64Enums.eDsElementType.BAR;
                    Res_Key.Dimension = Results64Enums.eDimension.LINE_1D;
                    switch (resultsType)
                    {
                        case ResultsType.InternalForces:
                        // Any resultsType other than Deformations gives internal forces.
                        default:
                            Res_Key.ResultType = Results64Enums.eResultType.PIN_FORCE_AT_END;
                            Res_Key.CoordSystem = Results64Enums.eCoordSystem.LOCAL;
                            break;
                        case ResultsType.Deformations:
                            Res_Key.ResultType = Results64Enums.eResultType.DISPLACEMENT_LINEAR_REACT;
                            Res_Key.CoordSystem = Results64Enums.eCoordSystem.LOCAL;
                            break;
                    }
                    break;
                // Surface members use the same resultsType choice as bars, mapped to their own
                // surface result types.
                case ResultsFor.Elem_2D:
                    ResultEntities = model.OfType<StructuralSurfaceMember>().ToList();
                    Res_Key.EntityType = Results64Enums.eDsElementType.PLATE;
                    Res_Key.Dimension = Results64Enums.eDimension.SURF_3D;
                    switch (resultsType)
                    {
                        case ResultsType.InternalForces:
                        default:
                            Res_Key.ResultType = Results64Enums.eResultType.S;
                            Res_Key.CoordSystem = Results64Enums.eCoordSystem.LOCAL;
                            break;
                        case ResultsType.Deformations:
                            Res_Key.ResultType = Results64Enums.eResultType.DEFORMATION;
                            Res_Key.CoordSystem = Results64Enums.eCoordSystem.LOCAL;
                            break;
                    }
                    break;
            }

            IReadOnlyList<IAnalysisObject> CaseList;
            switch (resultsCase)
            {
                case ResultsCase.Loadcase:
                // Any resultsCase other than Combination reads load cases.
                default:
                    CaseList = model.OfType<StructuralLoadCase>().ToList();
                    Res_Key.CaseType = Results64Enums.eDsElementType.LOAD_CASE;
                    break;
                case ResultsCase.Combination:
                    Res_Key.CaseType = Results64Enums.eDsElementType.COMBINATION;
                    CaseList = model.OfType<StructuralLoadCombination>().ToList();
                    break;
            }
            // Case-major order: with 2 cases and 3 members, six blocks are printed and stored,
            // first case 1 with members 1 to 3, then case 2.
            foreach (var loadcase in CaseList)
            {
                // The case's analysis id becomes the API id that selects which case the loaded
                // result belongs to.
                Res_Key.CaseId = (ApiGuid)loadcase.Id;
                foreach (var elem in ResultEntities)
                {
                    Res_Key.EntityName = elem.Name;

                    // Both calls read Res_Key as it stands now, so the EntityName and CaseId
                    // assignments must come first.
                    OutputWriter(Res_Key, loadcase.Name, Rapi, outputContent, outputLocation);
                    ResultBlocks.Add(ReadResults(Res_Key, Rapi, loadcase.Name));
                }
            }
        }

        /// <summary>
        /// Loads the result for the key and builds a banner naming the case and element, followed
        /// by either the library's own text dump or the fixed-width table from
        /// GetExtendedTextOutput.
        /// </summary>
        private static void OutputWriter(ResultKey ResKey, string loadname, ResultsAPI rapi, OutputContent outputContent, OutputLocation outputLocation)
        {
            StringBuilder sb = new StringBuilder();
            var Res = rapi.LoadResult(ResKey);
            switch (outputContent)
            {
                case OutputContent.Default:
                default:
                    sb.AppendLine();
                    sb.AppendLine("======================");
                    sb.AppendLine("---  Results for case < " + loadname + " > - elem < " + ResKey.EntityName + " >");
                    sb.AppendLine("======================");
                    sb.AppendLine(Res.GetTextOutput());
                    break;
                case OutputContent.Extended:
                    sb.AppendLine();
                    sb.AppendLine("======================");
                    sb.AppendLine("---  Results for case < " + loadname + " > - elem < " + ResKey.EntityName + " >");
                    sb.AppendLine("======================");
                    // The table is appended to the same builder after the banner.
                    GetExtendedTextOutput(ref sb, Res, rapi, ResKey);
                    break;
            }

            switch (outputLocation)
            {
                case OutputLocation.Screen:
                default:
                    Console.WriteLine(sb.ToString());
                    break;
                case OutputLocation.Txt_file:
                    // The file is opened in append mode, so ExtendedOutput.txt in
                    // Program.SenTempFolder keeps text from earlier calls and runs; the same text
                    // still goes to the console.
                    using (StreamWriter fsw = new StreamWriter(Path.Combine(Program.SenTempFolder, "ExtendedOutput.txt"), true))
                    {
                        fsw.WriteLine(sb.ToString());
                    }
                    Console.WriteLine(sb.ToString());
                    break;
            }
        }

        /// <summary>
        /// This list grows with every OutputResults call. Nothing here clears it, so blocks from
        /// earlier calls stay in it.
        /// </summary>
        public static List<ResultBlock> ResultBlocks = new List<ResultBlock>();
        /// <summary>
        /// Turns one loaded result into a ResultBlock: it sizes the table from the result type,
        /// names the columns after the magnitudes, and adds one row per layer and section.
        /// </summary>
        private static ResultBlock ReadResults(ResultKey ResKey, ResultsAPI rapi, string loadname)
        {
            int SecCount = 0;
            int MagCount = 0;

            Result Res;
            var Positions = new Dictionary<int, string>();
            Res = rapi.LoadResult(ResKey);
            int Layercount = Res.GetLayersCount();
            switch (ResKey.ResultType)
            {
                case Results64Enums.eResultType.S:
                case Results64Enums.eResultType.DEFORMATION:
                    MagCount = Res.GetMagnitudesCount();
                    SecCount = Res.GetMeshElementCount();
                    for (int i = 0; i < SecCount; i++)
                    {
                        // Each mesh element's position becomes "(x,y,z)" with three decimals and
                        // serves as the row's position label.
                        Positions.Add(i, string.Format("({0:0.000},{1:0.000},{2:0.000})", rapi.GetMeshElementPosition(Res, i).X, rapi.GetMeshElementPosition(Res, i).Y, rapi.GetMeshElementPosition(Res, i).Z));
                    }
                    break;
                case Results64Enums.eResultType.PIN_FORCE_AT_END:
                case Results64Enums.eResultType.DISPLACEMENT_LINEAR_REACT:
                    // For bar results, the last magnitude the result reports is left out of both
                    // the column names and the values.
                    MagCount = Res.GetMagnitudesCount() - 1;
                    SecCount = Res.GetSectionCount();
                    for (int i = 0; i < SecCount; i++)
                    {
                        // Bar sections are labelled by their x position along the member, for
                        // example "(2.500)".
                        Positions.Add(i, string.Format("({0:0.000})", Res.GetSectionPosX(i)));
                    }
                    break;
                case Results64Enums.eResultType.REACTION:
                    MagCount = Res.GetMagnitudesCount();
                    // Reactions have a single row whose position is "(N/A)".
                    SecCount = 1;
                    Positions.Add(0, "(N/A)");
                    break;
            }

            // For a result type outside these five cases, MagCount and SecCount stay 0, so the
            // block gets a header without value columns and no rows.
            string[] MagNames = new string[MagCount];
            for (int i = 0; i < MagCount; i++)
            {
                MagNames[i] = Res.GetMagnitudeName(i);
            }

            var header = new ResultHeader("Elem", "Case", "MinMax", "Pos", MagNames);
            var lines = new List<ResultLine>();
            // Stays empty when the result has a single layer, so those rows carry an empty MinMax.
            string MinMax = "";
            for (int ilayer = 0; ilayer < Layercount; ilayer++)
            {
                if (Layercount > 1)
                {
                    // Layers are read as Max/Min pairs per magnitude: layer 0 is "Max " plus the
                    // name of magnitude 0, layer 1 is "Min " plus the same name, and layer 2 is
                    // "Max " plus the name of magnitude 1.
                    MinMax = ilayer % 2 == 0 ? "Max " + Res.GetMagnitudeName(ilayer / 2) : "Min " + Res.GetMagnitudeName(ilayer / 2);
                }
                for (int isec = 0; isec < SecCount; isec++)
                {
                    double[] valsarr = new double[MagCount];
                    for (int imag = 0; imag < MagCount; imag++)
                    {
                        // Values are addressed as magnitude, section, layer; the inner loop fills
                        // one row in column order.
                        valsarr[imag] = Res.GetValue(imag, isec, ilayer);
                    }
                    // The keys 0 to SecCount-1 were all added above, so this lookup finds each
                    // row's position.
                    lines.Add(new ResultLine(ResKey.EntityName, loadname, MinMax, Positions[isec], valsarr));
                }
            }
            return new ResultBlock(header, lines);
        }

        /// <summary>
        /// Writes a result as a fixed-width text table into sb, sized by the same per-type rules as
        /// ReadResults. Each layer gets its own column header, and the values are scaled for
        /// display.
        /// </summary>
        private static void GetExtendedTextOutput(ref StringBuilder sb, Result Res, ResultsAPI rapi, ResultKey Res_Key)
        {
            double dValue = 0;

            int SecCount = 0;
            int MagCount = 0;
            int Layercount = 0;

            string fmt0 = "";
            string fmt1 = "";
            string fmt2 = "";
            string fmt3 = "";

            double fmt_multiply = 1.0;

            // This value is replaced in the switch below for all five known types; only an unknown
            // type keeps the full count, and its SecCount of 0 gives headers without rows.
            MagCount = Res.GetMagnitudesCount();
            Layercount = Res.GetLayersCount();

            Dictionary<int, string> PositionHuman = new Dictionary<int, string>();

            switch (Res_Key.ResultType)
            {
                case Results64Enums.eResultType.S:
                case Results64Enums.eResultType.DEFORMATION:
                    MagCount = Res.GetMagnitudesCount();
                    SecCount = Res.GetMeshElementCount();
                    for (int i = 0; i < SecCount; i++)
                    {
                        PositionHuman.Add(i, string.Format("   ({0:0.000},{1:0.000},{2:0.000})", rapi.GetMeshElementPosition(Res, i).X, rapi.GetMeshElementPosition(Res, i).Y, rapi.GetMeshElementPosition(Res, i).Z));
                    }
                    break;
                case Results64Enums.eResultType.PIN_FORCE_AT_END:
                case Results64Enums.eResultType.DISPLACEMENT_LINEAR_REACT:
                    MagCount = Res.GetMagnitudesCount() - 1;
                    SecCount = Res.GetSectionCount();
                    for (int i = 0; i < SecCount; i++)
                    {
                        PositionHuman.Add(i, string.Format("   ({0:0.000})", Res.GetSectionPosX(i)));
                    }
                    break;
                case Results64Enums.eResultType.REACTION:
                    MagCount = Res.GetMagnitudesCount();
                    SecCount = 1;
                    PositionHuman.Add(0, "   (N/A)");
                    break;
            }

            // Column widths: 6 for the "Elem" title and the row index, 14 for each magnitude
            // title.
            fmt0 = "{0,6}";
            fmt1 = "{0,6:0}";
            fmt2 = "{0,14}";

            switch (Res_Key.ResultType)
            {
                case Results64Enums.eResultType.S:
                case Results64Enums.eResultType.REACTION:
                case Results64Enums.eResultType.PIN_FORCE_AT_END:
                    fmt3 = "{0,14:0.00}";
                    // Forces and reactions are multiplied by 1e-04 and shown with two decimals; a
                    // raw 12345 prints as 1.23.
                    fmt_multiply = 1e-04;
                    break;
                case Results64Enums.eResultType.DEFORMATION:
                case Results64Enums.eResultType.DISPLACEMENT_LINEAR_REACT:
                    fmt3 = "{0,14:0.000}";
                    // Deformations are multiplied by 1000 and shown with three decimals; a raw
                    // 0.0021 prints as 2.100.
                    fmt_multiply = 1000;
                    break;
                default:
                    fmt3 = "{0}";
                    fmt_multiply = 1;
                    break;
            }

            using (StringWriter sw = new StringWriter())
            {
                string MinMax = "";
                for (int ilayer = 0; ilayer < Layercount; ilayer++)
                {
                    if (Layercount > 1)
                    {
                        MinMax = ilayer % 2 == 0 ? "Max " + Res.GetMagnitudeName(ilayer / 2) : "Min " + Res.GetMagnitudeName(ilayer / 2);
                        // Multi-layer results get a "layer Max …" or "layer Min …" line before
                        // each layer's column header.
                        sw.WriteLine("layer " + MinMax);
                    }
                    sw.Write(fmt0, "Elem");
                    for (int imag = 0; imag < MagCount; imag++)
                    {
                        sw.Write(fmt2, Res.GetMagnitudeName(imag));
                    }
                    sw.Write("   Location");
                    sw.WriteLine();
                    for (int isec = 0; isec < SecCount; isec++)
                    {
                        sw.Write(fmt1, isec);
                        for (int imag = 0; imag < MagCount; imag++)
                        {
                            dValue = Res.GetValue(imag, isec, ilayer);
                            // Any raw value above 9e20 prints as a right-aligned "N/A" in a
                            // 14-wide column and is not scaled.
                            sw.Write(dValue > 9e20 ? string.Format(fmt2, "N/A") : string.Format(fmt3, dValue * fmt_multiply));
                        }
                        // The position labels start with three spaces to separate them from the
                        // last value column.
                        sw.Write(PositionHuman[isec]);
                        sw.WriteLine();
                    }
                }
                // The whole table is appended to the caller's builder, after its banner.
                sb.Append(sw.ToString());
            }
        }
    }
    /// <summary>
    /// One table row: element name, case name, Max/Min label, position text, and the values in the
    /// order of the header's ValsHeaders.
    /// </summary>
    public struct ResultLine
    {
        public ResultLine(string _ElemName, string _CaseName, string _MinMax, string _Pos, double[] _Vals)
        {
            ElemName = _ElemName;
            CaseName = _CaseName;
            MinMax = _MinMax;
            Pos = _Pos;
            // The array reference is stored as passed, so later changes to that array show through
            // Vals.
            Vals = _Vals;
        }
        public string ElemName { get; }
        public string CaseName { get; }
        public string MinMax { get; }
        public string Pos { get; }
        public double[] Vals { get; }
    }

    /// <summary>
    /// Column titles for a ResultBlock; ReadResults always uses "Elem", "Case", "MinMax" and "Pos"
    /// plus one title per magnitude.
    /// </summary>
    public struct ResultHeader
    {
        public ResultHeader(string _ElemHeader, string _CaseHeader, string _MinMaxHeader, string _PosHeader, string[] _ValsHeaders)
        {
            ElemHeader = _ElemHeader;
            CaseHeader = _CaseHeader;
            MinMaxHeader = _MinMaxHeader;
            PosHeader = _PosHeader;
            ValsHeaders = _ValsHeaders;
        }

        public string ElemHeader { get; }
        public string CaseHeader { get; }
        public string MinMaxHeader { get; }
        public string PosHeader { get; }
        public string[] ValsHeaders { get; }
    }

    /// <summary>
    /// ResultBlock is one read-only table of a case/element pair: its header and its rows.
    /// </summary>
    public struct ResultBlock
    {
        public ResultBlock(ResultHeader _Header, List<ResultLine> _Lines)
        {
            Header = _Header;
            Lines = _Lines;
        }

        public ResultHeader Header { get; }
        /// <summary>
        /// The getter returns the same List instance that ReadResults filled, so rows can still be
        /// added or removed through it.
        /// </summary>
        public List<ResultLine> Lines { get; }
    }

    /// <summary>
    /// Switches treat unlisted OutputContent values as Default and unlisted OutputLocation values
    /// as Screen.
    /// </summary>
    public enum OutputContent { Default, Extended }
    public enum OutputLocation { Screen, Txt_file }
    /// <summary>
    /// OutputResults treats unlisted ResultsFor values as Elem_1D, unlisted ResultsType values as
    /// InternalForces and unlisted ResultsCase values as Loadcase.
    /// </summary>
    public enum ResultsFor { Elem_0D, Elem_1D, Elem_2D }
    public enum ResultsType { InternalForces, Deformations }
    public enum ResultsCase { Loadcase, Combination }
}
