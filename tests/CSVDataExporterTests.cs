/*
 * Exercises the CSV exporter end to end: each test builds the same small measurement and
 * application setup, exports it to a temporary directory or to memory, and compares the exact text
 * with expected lines. Settings() turns on most rows of the identification, setup and measured
 * data sections. IdentificationAndSetup plus MeasuredData give the text those settings must
 * produce with a comma delimiter, double quotes and row layout. The other tests vary one thing at
 * a time: delimiter and file extension, quotation, layout, appending, redirection to a side file,
 * stream export, error cases and compatibility-mode tag names.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.CSVExport;
using Agilent.B1500.Transport.CSVExport.ServiceInterface;
using Agilent.B1500.Test.Products.ServiceInterface;
using Xunit;

// One class, so that no two exports run at once: the exporter's delimiter is shared by all instances.
public class CSVDataExporterTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes into its own fresh directory.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("csvexport").FullName;

    /// <summary>
    /// Deleted recursively, since exports may create the out subdirectory and side files.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    private static Parameter P(string name, object value) => new Parameter(name, value);

    private static ParameterReadOnlyCollection Ps(params Parameter[] ps) => new ParameterReadOnlyCollection(ps);

    /// <summary>
    /// Every vector claims 2 by 2 points, so its four values become two slices of two when the
    /// two-dimensional layout splits them by Dimension2.
    /// </summary>
    private static DataVector V(string name, params double[] values) => new DataVector
    {
        Name = name, PhysicalUnit = "A", Dimension1 = 2, Dimension2 = 2,
        Data = new DataReadOnlyCollection(values.Select(v => new Data { Value = v }).ToArray()),
    };

    /// <summary>
    /// B's NaN checks the empty cell, and Unused is neither an axis nor function data, so no
    /// expected output contains it.
    /// </summary>
    private static MeasurementData Measurement() => new MeasurementData
    {
        DataVectors = new DataVectorReadOnlyCollection(new[] { V("A", 1, 2, 3, 4), V("B", 5, double.NaN, 7, 8), V("F", 9, 10, 11, 12), V("Unused", 0, 0, 0, 0) }),
        MetaData = new MetaData { Parameters = Ps(P("TestRecord.RecordTime", "2026-12-13T10:15:30"), P("TestRecord.TestTarget", "Die 7"), P("TestRecord.IterationIndex", 1)) },
        AnalysisSetup = new AnalysisSetup { Parameters = Ps(P(CSVDataExportTraits.GetXAxisDataNameParameterTag(), "B"), P(CSVDataExportTraits.GetYAxisDataNameParameterTag(), "A")) },
    };

    /// <summary>
    /// Vd appears twice, and the expected text merges both values into one row, 0.1 then 0.2; the
    /// boolean On is written quoted as text.
    /// </summary>
    private static TestSetup Setup() => new TestSetup("Id Vg", new ApplicationTestSetup
    {
        Name = "App",
        TestParameters = Ps(P("Vd", 0.1), P("On", true), P("Vd", 0.2)),
        DutParameters = Ps(P("Lg", 1e-6)),
    });

    /// <summary>
    /// Delimiter, Quotation and DataValueOrientation stay at their first enum members, which are
    /// comma, double quotes and row layout; test time, dimensions and redirection stay off.
    /// </summary>
    private static CSVDataExportSettings Settings() => new CSVDataExportSettings
    {
        IdentificationSectionTurnOn = true, IdentificationSetupTitle = true, IdentificationClassicTestName = true,
        IdentificationApplicationTestName = true, IdentificationTestDate = true, IdentificationDeviceID = true, IdentificationCount = true,
        SetupDataSectionTurnOn = true, SetupDataSectionTagInformation = true, SetupDataSectionTestParameters = true,
        SetupDataSectionDUTParameters = true, SetupDataSectionAnalysisSetup = true,
        MeasurementDataSectionTagInformation = true, MeasurementDataSectionDatanames = true, DataValueXYGraph = true,
    };

    private static string Lines(params string[] lines) => string.Concat(lines.Select(l => l + Environment.NewLine));

    // The date row follows the running culture, so the expected text is made in the same one.
    private static readonly string IdentificationAndSetup = Lines(
        "Setup title,\"Id Vg\"",
        "Application test name,\"App\"",
        "Test date,\"" + new DateTime(2026, 12, 13).ToShortDateString() + "\"",
        "Device ID,\"Die 7\"",
        "Count,1",
        "Test Parameter,Vd,0.1,0.2",
        "Test Parameter,On,\"true\"",
        "DUT Parameter,Lg,1E-06",
        "Analysis Setup,Analysis.Setup.Vector.Graph.XAxis.Name,\"B\"",
        "Analysis Setup,Analysis.Setup.Vector.Graph.YAxis.Name,\"A\"");

    /// <summary>
    /// The X-axis vector B comes before the Y-axis vector A, each line holds one point, and B's NaN
    /// gives an empty cell, as in the line with the 2.
    /// </summary>
    private static readonly string MeasuredData = Lines(
        "Data Name,\"B\",\"A\"",
        "Data Value,5,1",
        "Data Value,,2",
        "Data Value,7,3",
        "Data Value,8,4");

    /// <summary>
    /// Exports to memory through the stream token, so no file is needed; function data names are
    /// set only when given.
    /// </summary>
    private static string ExportToText(CSVDataExportSettings settings, ArrayList functionDataNames = null)
    {
        var exporter = new CSVDataExporter(Measurement(), Setup(), CSVDataExporter.ToStreamString) { ExportSettings = settings };
        if (functionDataNames != null)
            exporter.FunctionDataNames = functionDataNames;
        return Encoding.UTF8.GetString(exporter.ExporttoStream(false).ToArray());
    }

    /// <summary>
    /// A name without an extension gets .csv for comma, .PRN is written as .prn for space, and .txt
    /// is kept for tab; out/run also checks a name that includes a subdirectory.
    /// </summary>
    [Theory]
    [InlineData(EDelimiter.DelimiterComma, "out/run", "out/run.csv")]
    [InlineData(EDelimiter.DelimiterSpace, "run.PRN", "run.prn")]
    [InlineData(EDelimiter.DelimiterTab, "run.txt", "run.txt")]
    public void ExportToFileThroughTheInterfaceWritesAllSections(EDelimiter delimiter, string name, string written)
    {
        Directory.CreateDirectory(Path.Combine(dir, "out"));
        var settings = Settings();
        settings.Delimiter = delimiter;
        ICSVDataExporter exporter = new CSVDataExporter
        {
            DataPackage = Measurement(), SetupPackage = Setup(), FileName = Path.Combine(dir, name), ExportSettings = settings,
        };

        Assert.True(exporter.ExporttoCSV(false));

        // Replacing every comma works because no expected value contains one.
        string d = delimiter switch { EDelimiter.DelimiterSpace => " ", EDelimiter.DelimiterTab => "\t", _ => "," };
        Assert.Equal((IdentificationAndSetup + MeasuredData).Replace(",", d), File.ReadAllText(Path.Combine(dir, written)));
        // One file in the whole tree shows that nothing goes to a side file while redirection is
        // off.
        Assert.Single(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
    }

    /// <summary>
    /// With no quotation, the title row still has double quotes while the application test name has
    /// none; the count and parameter values are never quoted.
    /// </summary>
    [Theory]
    [InlineData(EQuotation.QuotationDouble, "\"Id Vg\"", "\"App\"")]
    [InlineData(EQuotation.QuotationSingle, "'Id Vg'", "'App'")]
    [InlineData(EQuotation.QuotationNone, "\"Id Vg\"", "App")]
    public void QuotationWrapsTextButNeverNumbers(EQuotation quotation, string title, string testName)
    {
        var settings = Settings();
        settings.Quotation = quotation;

        string[] lines = ExportToText(settings).Split(Environment.NewLine);

        Assert.Equal("Setup title," + title, lines[0]);
        Assert.Equal("Application test name," + testName, lines[1]);
        Assert.Equal("Count,1", lines[4]);
        Assert.Equal("Test Parameter,Vd,0.1,0.2", lines[5]);
    }

    /// <summary>
    /// Expected lines are joined by '|'. Row layout gives one column per vector and one line per
    /// point, and column layout gives one line per vector. With the two-dimensional array, each
    /// vector splits by Dimension2: B's 5, NaN, 7, 8 becomes slice 1 (5 and an empty cell) and
    /// slice 2 (7 and 8), and each slice reports Dimension1 2 and its slice number as Dimension2.
    /// </summary>
    [Theory]
    [InlineData(EOrientation.OrientationRow, false,
        "Dimension1,2,2,2|Dimension2,2,2,2|Data Name,\"B\",\"A\",\"F\"|Data Value,5,1,9|Data Value,,2,10|Data Value,7,3,11|Data Value,8,4,12")]
    [InlineData(EOrientation.OrientationColumn, false,
        "Dimension1,Dimension2,Data Name,Data Value,Data Value,Data Value,Data Value|2,2,\"B\",5,,7,8|2,2,\"A\",1,2,3,4|2,2,\"F\",9,10,11,12")]
    [InlineData(EOrientation.OrientationRow, true,
        "Dimension1,2,2,2,2,2,2|Dimension2,1,1,1,2,2,2|Data Name,\"B\",\"A\",\"F\",\"B\",\"A\",\"F\"|Data Value,5,1,9,7,3,11|Data Value,,2,10,8,4,12")]
    [InlineData(EOrientation.OrientationColumn, true,
        "Dimension1,Dimension2,Data Name,Data Value,Data Value|2,1,\"B\",5,|2,1,\"A\",1,2|2,1,\"F\",9,10|2,2,\"B\",7,8|2,2,\"A\",3,4|2,2,\"F\",11,12")]
    public void MeasuredDataTakesTheChosenLayoutInDisplayOrder(EOrientation orientation, bool twoDimensional, string expected)
    {
        // Identification and setup sections stay off, so only the measured data is written.
        var settings = new CSVDataExportSettings
        {
            DataValueOrientation = orientation, MeasurementDataSectionTwoDimensionalArray = twoDimensional,
            MeasurementDataSectionTagInformation = true, MeasurementDataSectionDimensions = true, MeasurementDataSectionDatanames = true,
            DataValueXYGraph = true,
        };

        // F, listed as function data, follows the two axis vectors.
        Assert.Equal(Lines(expected.Split('|')), ExportToText(settings, new ArrayList { "F" }));
    }

    [Fact]
    public void AppendAddsToTheFileAndAFreshExportStartsOver()
    {
        var exporter = new CSVDataExporter(Measurement(), Setup(), Path.Combine(dir, "run")) { ExportSettings = Settings() };
        string file = Path.Combine(dir, "run.csv");

        exporter.ExporttoCSV(false);
        // Appending adds a second full copy to the same file.
        exporter.ExporttoCSV(true);
        Assert.Equal(IdentificationAndSetup + MeasuredData + IdentificationAndSetup + MeasuredData, File.ReadAllText(file));

        // Without append, the file starts over with one copy.
        exporter.ExporttoCSV(false);
        Assert.Equal(IdentificationAndSetup + MeasuredData, File.ReadAllText(file));
    }

    [Fact]
    public void RedirectionSendsIdentificationAndSetupToTheSideFileOnEveryExport()
    {
        var settings = Settings();
        // With both redirect flags, identification and setup rows go to a file with -s before the
        // extension, and the data file keeps only the measured data; appending applies to both
        // files.
        settings.IdentificationRedirectData = true;
        settings.SetupDataSectionRedirect = true;
        var exporter = new CSVDataExporter(Measurement(), Setup(), Path.Combine(dir, "run")) { ExportSettings = settings };

        exporter.ExporttoCSV(false);
        exporter.ExporttoCSV(true);

        // GetFilesForIndexing gives the data file for false and the side file for true.
        Assert.Equal(Path.Combine(dir, "run.csv"), exporter.GetFilesForIndexing(false));
        Assert.Equal(Path.Combine(dir, "run-s.csv"), exporter.GetFilesForIndexing(true));
        Assert.Equal(MeasuredData + MeasuredData, File.ReadAllText(Path.Combine(dir, "run.csv")));
        Assert.Equal(IdentificationAndSetup + IdentificationAndSetup, File.ReadAllText(Path.Combine(dir, "run-s.csv")));
    }

    [Fact]
    public void StreamExportReturnsTheTextInMemory()
    {
        var exporter = new CSVDataExporter(Measurement(), Setup(), CSVDataExporter.ToStreamString) { ExportSettings = Settings() };

        MemoryStream stream = exporter.ExporttoStream(false);

        Assert.Equal(IdentificationAndSetup + MeasuredData, Encoding.UTF8.GetString(stream.ToArray()));
        // A stream export reports an empty string for the data file.
        Assert.Equal(string.Empty, exporter.GetFilesForIndexing(false));

        // Redirected sections go to STREAM-s.csv in the working directory, whole when each export returns.
        var settings = Settings();
        settings.IdentificationRedirectData = true;
        settings.SetupDataSectionRedirect = true;
        exporter.ExportSettings = settings;
        // The side file of a stream export goes to the working directory, which is shared by the
        // whole process, so it is moved to the temporary directory and restored in finally.
        string workingDirectory = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(dir);
        try
        {
            Assert.Equal(MeasuredData, Encoding.UTF8.GetString(exporter.ExporttoStream(false).ToArray()));
            Assert.Equal(IdentificationAndSetup, File.ReadAllText(Path.Combine(dir, "STREAM-s.csv")));
            exporter.ExporttoStream(true);
            Assert.Equal(IdentificationAndSetup + IdentificationAndSetup, File.ReadAllText(Path.Combine(dir, "STREAM-s.csv")));
        }
        finally
        {
            Directory.SetCurrentDirectory(workingDirectory);
        }
    }

    [Fact]
    public void MissingInputsAndUnusableFileNamesGiveTheHostsExportErrors()
    {
        string file = Path.Combine(dir, "run");
        // A null measurement or a null setup gives AutoExportFailureException.
        Assert.Throws<AutoExportFailureException>(() => new CSVDataExporter(null, Setup(), file) { ExportSettings = Settings() }.ExporttoCSV(false));
        Assert.Throws<AutoExportFailureException>(() => new CSVDataExporter(Measurement(), null, file) { ExportSettings = Settings() }.ExporttoCSV(false));
        // So does an export with no ExportSettings assigned.
        Assert.Throws<AutoExportFailureException>(() => new CSVDataExporter(Measurement(), Setup(), file).ExporttoStream(false));

        // An empty name, or a directory that doesn't exist, gives AutoExportFileCreationException,
        // with the I/O error as its inner exception.
        Assert.Throws<AutoExportFileCreationException>(() => new CSVDataExporter(Measurement(), Setup(), "") { ExportSettings = Settings() }.ExporttoCSV(false));
        var e = Assert.Throws<AutoExportFileCreationException>(() =>
            new CSVDataExporter(Measurement(), Setup(), Path.Combine(dir, "missing", "run")) { ExportSettings = Settings() }.ExporttoCSV(false));
        Assert.IsType<DirectoryNotFoundException>(e.InnerException);
    }

    [Fact]
    public void CompatibilityModeTagsHaveNoSpace()
    {
        // In compatibility mode the tags drop their spaces, and the identification tag names are
        // one empty string.
        Assert.Equal(new[] { string.Empty }, CSVDataExportTraits.GetAllIdentificationSectionTagNames(true));
        Assert.Equal("TestParameter", CSVDataExportTraits.GetTestParameterTagName(true));
        Assert.Equal("DUTParameter", CSVDataExportTraits.GetDUTParameterTagName(true));
        Assert.Equal("AnalysisSetup", CSVDataExportTraits.GetAnalysisParameterTagName(true));
        Assert.Equal("DataName", CSVDataExportTraits.GetDataNamesTagName(true));
        Assert.Equal("DataUnit", CSVDataExportTraits.GetDataUnitTagName(true));
        Assert.Equal("DataValue", CSVDataExportTraits.GetDataValueTagName(true));
    }
}
