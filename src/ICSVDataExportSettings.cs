namespace Agilent.B1500.Transport.CSVExport.ServiceInterface
{
    /// <summary>
    /// Character that separates the values of one line; it also picks the file extension
    /// </summary>
    public enum EDelimiter
    {
        DelimiterComma,
        DelimiterSpace,
        DelimiterTab
    }

    /// <summary>
    /// Quotation put around text values
    /// </summary>
    public enum EQuotation
    {
        QuotationDouble,
        QuotationSingle,
        QuotationNone
    }

    /// <summary>
    /// Layout of the measured data values: one column per vector (row) or one line per vector (column)
    /// </summary>
    public enum EOrientation
    {
        OrientationRow,
        OrientationColumn
    }

    /// <summary>
    /// Export settings read by the exporter: which sections and rows are written, and how
    /// </summary>
    public interface ICSVDataExportSettings
    {
        EDelimiter Delimiter { get; }
        EQuotation Quotation { get; }
        EOrientation DataValueOrientation { get; }

        bool IdentificationSectionTurnOn { get; }
        bool IdentificationRedirectData { get; }
        bool IdentificationSetupTitle { get; }
        bool IdentificationClassicTestName { get; }
        bool IdentificationApplicationTestName { get; }
        bool IdentificationTestDate { get; }
        bool IdentificationTestTime { get; }
        bool IdentificationDeviceID { get; }
        bool IdentificationCount { get; }
        bool IdentificationFlags { get; }
        bool IdentificationRemarks { get; }
        bool IdentificationParameters { get; }
        bool IsExportParameters { get; }

        bool SetupDataSectionTurnOn { get; }
        bool SetupDataSectionRedirect { get; }
        bool SetupDataSectionTagInformation { get; }
        bool SetupDataSectionTestParameters { get; }
        bool SetupDataSectionDUTParameters { get; }
        bool SetupDataSectionAnalysisSetup { get; }

        bool MeasurementDataSectionTagInformation { get; }
        bool MeasurementDataSectionDimensions { get; }
        bool MeasurementDataSectionDatanames { get; }
        bool MeasurementDataSectionDataUnits { get; }
        bool MeasurementDataSectionTwoDimensionalArray { get; }

        bool DataValueXYGraph { get; }
        bool DataValueListDisplay { get; }
        bool DataValueParameterDisplay { get; }
    }
}
