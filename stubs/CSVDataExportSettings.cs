// Stand-in for the host measurement program's export settings: what the user chose in the host's
// export dialog, handed to the exporter as ExportSettings.
namespace Agilent.B1500.Transport
{
    using Agilent.B1500.Transport.CSVExport.ServiceInterface;

    public class CSVDataExportSettings : ICSVDataExportSettings
    {
        public EDelimiter Delimiter { get; set; }
        public EQuotation Quotation { get; set; }
        public EOrientation DataValueOrientation { get; set; }
        public bool IdentificationSectionTurnOn { get; set; }
        public bool IdentificationRedirectData { get; set; }
        public bool IdentificationSetupTitle { get; set; }
        public bool IdentificationClassicTestName { get; set; }
        public bool IdentificationApplicationTestName { get; set; }
        public bool IdentificationTestDate { get; set; }
        public bool IdentificationTestTime { get; set; }
        public bool IdentificationDeviceID { get; set; }
        public bool IdentificationCount { get; set; }
        public bool IdentificationFlags { get; set; }
        public bool IdentificationRemarks { get; set; }
        public bool IdentificationParameters { get; set; }
        public bool IsExportParameters { get; set; }
        public bool SetupDataSectionTurnOn { get; set; }
        public bool SetupDataSectionRedirect { get; set; }
        public bool SetupDataSectionTagInformation { get; set; }
        public bool SetupDataSectionTestParameters { get; set; }
        public bool SetupDataSectionDUTParameters { get; set; }
        public bool SetupDataSectionAnalysisSetup { get; set; }
        public bool MeasurementDataSectionTagInformation { get; set; }
        public bool MeasurementDataSectionDimensions { get; set; }
        public bool MeasurementDataSectionDatanames { get; set; }
        public bool MeasurementDataSectionDataUnits { get; set; }
        public bool MeasurementDataSectionTwoDimensionalArray { get; set; }
        public bool DataValueXYGraph { get; set; }
        public bool DataValueListDisplay { get; set; }
        public bool DataValueParameterDisplay { get; set; }
    }
}
