// Stand-in for the analysis host's API (namespaces SCIA.OpenAPI, SCIA.OpenAPI.Results,
// Results64Enums and ModelExchanger.AnalysisDataModel), with only the members that this program
// calls. The host program can't run here: this stand-in opens a calculated project file (the
// format is in the README) and hands back the results stored in it. It computes no analysis and
// makes up no values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ModelExchanger.AnalysisDataModel;
using ModelExchanger.AnalysisDataModel.Loads;
using ModelExchanger.AnalysisDataModel.Models;
using ModelExchanger.AnalysisDataModel.StructuralElements;
using Results64Enums;
using SCIA.OpenAPI.Results;

namespace Results64Enums
{
    public enum eDsElementType { NODE, BAR, PLATE, LOAD_CASE, COMBINATION }
    public enum eDimension { POINT_2D, LINE_1D, SURF_3D }
    public enum eResultType { REACTION, PIN_FORCE_AT_END, DISPLACEMENT_LINEAR_REACT, S, DEFORMATION }
    public enum eCoordSystem { GLOBAL, LOCAL }
}

namespace ModelExchanger.AnalysisDataModel
{
    public interface IAnalysisObject
    {
        Guid Id { get; }
        string Name { get; }
    }

    /// <summary>
    /// An object of the project: its name from the file and a new Id.
    /// </summary>
    public abstract class AnalysisObject : IAnalysisObject
    {
        protected AnalysisObject(string name) { Name = name; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
    }
}

namespace ModelExchanger.AnalysisDataModel.Models
{
    public class AnalysisModel : List<IAnalysisObject> { }
}

namespace ModelExchanger.AnalysisDataModel.StructuralElements
{
    public class StructuralPointSupport : AnalysisObject { public StructuralPointSupport(string name) : base(name) { } }
    public class StructuralCurveMember : AnalysisObject { public StructuralCurveMember(string name) : base(name) { } }
    public class StructuralSurfaceMember : AnalysisObject { public StructuralSurfaceMember(string name) : base(name) { } }
}

namespace ModelExchanger.AnalysisDataModel.Loads
{
    public class StructuralLoadCase : AnalysisObject { public StructuralLoadCase(string name) : base(name) { } }
    public class StructuralLoadCombination : AnalysisObject { public StructuralLoadCombination(string name) : base(name) { } }
}

namespace SCIA.OpenAPI
{
    public readonly record struct ApiGuid(Guid Value)
    {
        public static explicit operator ApiGuid(Guid id) => new ApiGuid(id);
    }

    public class Environment
    {
        public EsaProject OpenProject(string path) => new EsaProject(path);
    }

    /// <summary>
    /// A calculated project read from its file: the objects and the results stored in it.
    /// </summary>
    public class EsaProject
    {
        public EsaModel Model { get; } = new EsaModel();
        public AnalysisModel AnalysisModel { get; } = new AnalysisModel();

        internal EsaProject(string path)
        {
            Result current = null;
            int lineNo = 0;
            foreach (string raw in File.ReadLines(path))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.Contains(':'))
                {
                    // A row of the open result: its position before the ':' and its values after it.
                    string[] parts = line.Split(':');
                    double[] vals = Numbers(parts[1]);
                    if (current == null || vals.Length != current.Magnitudes.Length * current.Layers)
                        throw new FormatException($"{path}:{lineNo}: a row needs an open Result and one value per magnitude and layer");
                    current.Rows.Add((Numbers(parts[0]), vals));
                    continue;
                }
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "StructuralLoadCase": AnalysisModel.Add(new StructuralLoadCase(words[1])); break;
                    case "StructuralLoadCombination": AnalysisModel.Add(new StructuralLoadCombination(words[1])); break;
                    case "StructuralPointSupport": AnalysisModel.Add(new StructuralPointSupport(words[1])); break;
                    case "StructuralCurveMember": AnalysisModel.Add(new StructuralCurveMember(words[1])); break;
                    case "StructuralSurfaceMember": AnalysisModel.Add(new StructuralSurfaceMember(words[1])); break;
                    case "Result":
                        IAnalysisObject loadCase = AnalysisModel.FirstOrDefault(o => (o is StructuralLoadCase || o is StructuralLoadCombination) && o.Name == words[1])
                            ?? throw new FormatException($"{path}:{lineNo}: unknown case {words[1]}");
                        current = new Result((ApiGuid)loadCase.Id, words[2], Enum.Parse<eResultType>(words[3]), int.Parse(words[4]), words.Skip(5).ToArray());
                        Model.Results.Add(current);
                        break;
                    default:
                        throw new FormatException($"{path}:{lineNo}: unknown line {words[0]}");
                }
            }
        }

        private static double[] Numbers(string text) =>
            text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
    }

    public class EsaModel
    {
        internal List<Result> Results = new List<Result>();

        /// <summary>
        /// A new results interface, or null when the project holds no results.
        /// </summary>
        public ResultsAPI InitializeResultsAPI() => Results.Count == 0 ? null : new ResultsAPI(Results);
    }
}

namespace SCIA.OpenAPI.Results
{
    public class ResultKey
    {
        public eDsElementType CaseType { get; set; }
        public SCIA.OpenAPI.ApiGuid CaseId { get; set; }
        public eDsElementType EntityType { get; set; }
        public string EntityName { get; set; }
        public eDimension Dimension { get; set; }
        public eResultType ResultType { get; set; }
        public eCoordSystem CoordSystem { get; set; }
    }

    public record struct MeshElementPosition(double X, double Y, double Z);

    /// <summary>
    /// One stored result: its magnitude names and its rows, each a position and one value per
    /// magnitude and layer, layer after layer.
    /// </summary>
    public class Result
    {
        internal Result(SCIA.OpenAPI.ApiGuid caseId, string entityName, eResultType resultType, int layers, string[] magnitudes)
        {
            CaseId = caseId;
            EntityName = entityName;
            ResultType = resultType;
            Layers = layers;
            Magnitudes = magnitudes;
        }

        internal readonly SCIA.OpenAPI.ApiGuid CaseId;
        internal readonly string EntityName;
        internal readonly eResultType ResultType;
        internal readonly int Layers;
        internal readonly string[] Magnitudes;
        internal readonly List<(double[] Pos, double[] Vals)> Rows = new List<(double[] Pos, double[] Vals)>();

        /// <summary>
        /// The host's plain text: the magnitude names, then one line of values per row.
        /// </summary>
        public string GetTextOutput() =>
            string.Join(System.Environment.NewLine, Rows.Select(r => string.Join(" ", r.Vals.Select(v => v.ToString(CultureInfo.InvariantCulture))))
                .Prepend(string.Join(" ", Magnitudes)));
        public int GetLayersCount() => Layers;
        public int GetMagnitudesCount() => Magnitudes.Length;
        public string GetMagnitudeName(int i) => Magnitudes[i];
        public int GetMeshElementCount() => Rows.Count;
        public int GetSectionCount() => Rows.Count;
        public double GetSectionPosX(int i) => Rows[i].Pos[0];
        public double GetValue(int magnitude, int section, int layer) => Rows[section].Vals[layer * Magnitudes.Length + magnitude];
    }

    public class ResultsAPI
    {
        private readonly List<Result> results;

        internal ResultsAPI(List<Result> results) { this.results = results; }

        /// <summary>
        /// The stored result whose case, element name and result type match the key.
        /// </summary>
        public Result LoadResult(ResultKey key) =>
            results.FirstOrDefault(r => r.CaseId == key.CaseId && r.EntityName == key.EntityName && r.ResultType == key.ResultType)
                ?? throw new KeyNotFoundException($"the project holds no {key.ResultType} result for {key.EntityName} in this case");

        public MeshElementPosition GetMeshElementPosition(Result result, int i) =>
            new MeshElementPosition(result.Rows[i].Pos[0], result.Rows[i].Pos[1], result.Rows[i].Pos[2]);
    }
}
