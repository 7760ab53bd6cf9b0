// Does the host program's part once: builds a small measurement, its setup and the export
// settings, then exports them to the file named by the first argument, or to memory for STREAM.
using System;
using System.Collections;
using System.IO;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.CSVExport;
using Agilent.B1500.Transport.CSVExport.ServiceInterface;

// Without a first argument there is no target, so the usage goes to standard error and the exit
// code is 1.
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Example <file name>|STREAM");
    return 1;
}

// Builds a one-column vector: Dimension1 is the count of values and Dimension2 is 1, so three
// values give a 3 by 1 vector whose points are the values in order.
DataVector Vector(string name, string unit, params double[] values)
{
    var points = Array.ConvertAll(values, v => new Data { Value = v });
    return new DataVector { Name = name, PhysicalUnit = unit, Dimension1 = values.Length, Dimension2 = 1, Data = new DataReadOnlyCollection(points) };
}

// As the tests expect, record time feeds the test date row, test target feeds the device ID row
// and iteration index feeds the count row; the analysis setup names Vg as X axis and Id as Y axis,
// so these two come first in the data section.
var measurement = new MeasurementData
{
    DataVectors = new DataVectorReadOnlyCollection(new[]
    {
        Vector("Vg", "V", 0.0, 0.5, 1.0),
        Vector("Id", "A", 1e-9, 2.5e-6, 1.2e-4),
        Vector("gm", "S", 0.0, 5e-6, 2.4e-4),
    }),
    MetaData = new MetaData
    {
        Parameters = new ParameterReadOnlyCollection(new[]
        {
            new Parameter("TestRecord.RecordTime", "2026-12-13T10:15:30"),
            new Parameter("TestRecord.TestTarget", "Wafer1-Die7"),
            new Parameter("TestRecord.IterationIndex", 1),
            new Parameter("TestRecord.Flag", "Good"),
            new Parameter("TestRecord.Remarks", "first run"),
            new Parameter("TestRecord.Parameters", "Vd=0.1"),
        }),
    },
    AnalysisSetup = new AnalysisSetup
    {
        Parameters = new ParameterReadOnlyCollection(new[]
        {
            new Parameter(CSVDataExportTraits.GetXAxisDataNameParameterTag(), "Vg"),
            new Parameter(CSVDataExportTraits.GetYAxisDataNameParameterTag(), "Id"),
        }),
    },
};

// The title becomes the setup title row, and the application setup's name becomes the application
// test name row.
var setup = new TestSetup("Id-Vg", new ApplicationTestSetup
{
    Name = "Id-Vg sweep",
    TestParameters = new ParameterReadOnlyCollection(new[] { new Parameter("Vd", 0.1), new Parameter("Compliance", 0.1) }),
    DutParameters = new ParameterReadOnlyCollection(new[] { new Parameter("Lg", 1e-6), new Parameter("Wg", 1e-5) }),
});

// Flags not named here stay false, so nothing is redirected to a side file and no dimension rows
// are written.
var settings = new CSVDataExportSettings
{
    Delimiter = EDelimiter.DelimiterComma,
    Quotation = EQuotation.QuotationDouble,
    DataValueOrientation = EOrientation.OrientationRow,
    IdentificationSectionTurnOn = true,
    IdentificationSetupTitle = true,
    IdentificationApplicationTestName = true,
    IdentificationTestDate = true,
    IdentificationTestTime = true,
    IdentificationDeviceID = true,
    IdentificationCount = true,
    IdentificationFlags = true,
    IdentificationRemarks = true,
    IdentificationParameters = true,
    IsExportParameters = true,
    SetupDataSectionTurnOn = true,
    SetupDataSectionTagInformation = true,
    SetupDataSectionTestParameters = true,
    SetupDataSectionDUTParameters = true,
    SetupDataSectionAnalysisSetup = true,
    MeasurementDataSectionTagInformation = true,
    MeasurementDataSectionDatanames = true,
    MeasurementDataSectionDataUnits = true,
    DataValueXYGraph = true,
};

// gm is neither axis, so it is exported only because it is listed as function data, after Vg and
// Id.
var exporter = new CSVDataExporter(measurement, setup, args[0])
{
    ExportSettings = settings,
    FunctionDataNames = new ArrayList { "gm" },
};

// An argument equal to the exporter's stream token sends the export to memory instead of a file.
if (args[0] == CSVDataExporter.ToStreamString)
{
    // false starts fresh rather than appending, and the bytes are read back as UTF-8, as the tests
    // do.
    MemoryStream stream = exporter.ExporttoStream(false);
    Console.Write(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
}
else
{
    exporter.ExporttoCSV(false);
    // Prints the data file's path, then the path given for the side file that redirected sections
    // would use.
    Console.WriteLine(exporter.GetFilesForIndexing(false));
    Console.WriteLine(exporter.GetFilesForIndexing(true));
}
return 0;
