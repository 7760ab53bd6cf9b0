/*
 * Writes one measurement record and its test setup as delimited text, either to a file on disk or,
 * when FileName equals ToStreamString, to an in-memory stream. Each export call first sets the
 * static delimiter, the file extension and the quote marks from the settings, opens the main
 * writer, then writes the identification, setup and measurement sections in that order. The first
 * two sections write through currentStream, which points either at the main writer or at a side
 * file named with a "-s" suffix; measurement rows are written only to the main writer. The data
 * vectors that appear, and their order, come from data display names held in the analysis
 * parameters plus FunctionDataNames. They are laid out row-wise or column-wise, flat or as
 * two-dimensional blocks.
 */
namespace Agilent.B1500.Transport.CSVExport
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Globalization;
    using Agilent.B1500.Transport.CSVExport.ServiceInterface;
    
    /// <summary>
    /// An instance keeps its inputs, open writers, derived file names and data name lists in fields
    /// during and between calls, so each export on an instance can depend on what the previous one
    /// left behind, such as the side file name or the file extension.
    /// </summary>
    public class CSVDataExporter : ICSVDataExporter
    {
        /// <summary>
        /// Static, so every instance shares it: SetDelimiter overwrites it on each export, and
        /// GetDelimiter returns whatever the most recent export on any instance chose.
        /// </summary>
        private static string delimiter = string.Empty;
        /// <summary>
        /// Inserted between the base name and the extension of the side file, so FileName "run1"
        /// with a comma delimiter gives the side file "run1-s.csv".
        /// </summary>
        private const string strRedirectionSuffix = "-s";
        private string fileName = string.Empty;
        /// <summary>
        /// CreateStreamWriter compares against this exactly and case-sensitively, so only this
        /// spelling selects the MemoryStream target; any other non-empty value is treated as a file
        /// path.
        /// </summary>
        public const string ToStreamString = "STREAM";
        private MeasurementData dataPackage;
        private TestSetup setupPackage;
        private ICSVDataExportSettings exportOptions;
        /// <summary>
        /// Main output writer; the measurement section writes only here. Close sets it to null so
        /// that the next export opens a new writer.
        /// </summary>
        private StreamWriter csvStream;
        /// <summary>
        /// Writer for the side file, opened on demand by CreateRedirectionStreamWriter when a
        /// redirected section is turned on.
        /// </summary>
        private StreamWriter redirectionStream;
        /// <summary>
        /// Target of the identification and setup writers. It only ever refers to csvStream or to
        /// redirectionStream and owns no writer of its own.
        /// </summary>
        private StreamWriter currentStream;
        /// <summary>
        /// Append flag of the current export, kept so that the section writers can pass it on when
        /// they open the side file.
        /// </summary>
        private bool bAppendMode;
        /// <summary>
        /// Set when the side file is opened during the current export, so that a second redirected
        /// section reuses the same writer. It is cleared wherever the side writer is closed.
        /// </summary>
        private bool bRedirectionExists;
        /// <summary>
        /// Extra data names that SortDataNames appends after the display categories. Entries must
        /// be strings, because WriteFormattedMeasurementData converts the ordered list to a string
        /// array.
        /// </summary>
        private ArrayList functionDataNames = new ArrayList();
        /// <summary>
        /// Filled once by CreateRedirectionFile and then reused by every later export on this
        /// instance, even if FileName or the delimiter changes.
        /// </summary>
        private string redirectionFileName = string.Empty;
        /// <summary>
        /// Quote marks placed around non-numeric values; both are empty when quotation is off.
        /// </summary>
        private string prefixQuotation = string.Empty;
        private string suffixQuotation = string.Empty;
        private const string prefixDefaultQuotation = "\"";
        private const string suffixDefaultQuotation = "\"";
        /// <summary>
        /// Created by CreateStreamWriter for the ToStreamString target; it stays null for exports
        /// that only write files.
        /// </summary>
        private MemoryStream temporaryStream;
        /// <summary>
        /// Set by SetDelimiter to ".csv", ".prn" or ".txt". An unknown delimiter leaves the
        /// previous value in place, so on a first export it is still empty.
        /// </summary>
        private string fileExtension = string.Empty;
        /// <summary>
        /// Full path of the last main file opened, reported by GetFilesForIndexing(false); it is
        /// not set for the in-memory target.
        /// </summary>
        private string strIndexingFileName = string.Empty;
        /// <summary>
        /// Strings that make GetFormattedData add double quotes when quotation is off. The list
        /// holds all three delimiters, not just the one in use.
        /// </summary>
        private string[] delimitersAndNewLine = { ",", " ", "\t", "\n" };
        /// <summary>
        /// Data names read from the analysis parameters, one list per display category; all four
        /// lists are cleared at the start of each measurement section.
        /// </summary>
        private ArrayList dataDisplayXDataNames = new ArrayList();
        private ArrayList dataDisplayYDataNames = new ArrayList();
        private ArrayList dataDisplayListDataNames = new ArrayList();
        private ArrayList dataDisplayScalarDataNames = new ArrayList();
        /// <summary>
        /// Final column order, built by SortDataNames from the four category lists and
        /// functionDataNames.
        /// </summary>
        private ArrayList orderedDataNames = new ArrayList();
        /// <summary>
        /// Matches the four cases, 0 to 3, in IsIndexForDataNames and InsertValidatedDataName.
        /// </summary>
        private const int nDataDisplayDataNameCategories = 4;

        /// <summary>
        /// Leaves every input unset, ExportSettings included. DataPackage, SetupPackage,
        /// ExportSettings and a non-empty FileName must all be set before an export, or the export
        /// throws.
        /// </summary>
        public CSVDataExporter()
        {
            this.dataPackage = null;
            this.setupPackage = null;
            this.fileName = string.Empty;
        }

        /// <summary>
        /// FileName starts empty here, so it must be set before exporting; ExportSettings must also
        /// be set.
        /// </summary>
        public CSVDataExporter(MeasurementData measurementData, TestSetup setup)
        {
            dataPackage = measurementData;
            setupPackage = setup;
            fileName = string.Empty;
        }

        /// <summary>
        /// Passing ToStreamString as fileName exports into memory. Any other value is used as a
        /// path, with the delimiter's extension added unless the name already ends with it in any
        /// letter case.
        /// </summary>
        public CSVDataExporter(MeasurementData measurementData, TestSetup setup, string fileName)
        {
            dataPackage = measurementData;
            setupPackage = setup;
            this.fileName = fileName;
        }

        public MeasurementData DataPackage
        {
            get
            {
                return this.dataPackage;
            }
            set
            {
                this.dataPackage = value;
            }
        }

        public TestSetup SetupPackage
        {
            get
            {
                return this.setupPackage;
            }
            set
            {
                this.setupPackage = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        /// <summary>
        /// The setter replaces the list itself. The list must not be null, because SortDataNames
        /// reads its Count.
        /// </summary>
        public ArrayList FunctionDataNames
        {
            get
            {
                return this.functionDataNames;
            }
            set
            {
                functionDataNames = value;
            }
        }

        /// <summary>
        /// Must be set before any export, since every section and every format choice reads it.
        /// </summary>
        public ICSVDataExportSettings ExportSettings
        {
            get
            {
                return this.exportOptions;
            }
            set
            {
                exportOptions = value;
            }
        }

        /// <summary>
        /// Null until an export targets ToStreamString, and each such export without append creates
        /// a new MemoryStream. After ExporttoCSV that stream has been closed by Close, while
        /// ExporttoStream leaves it open.
        /// </summary>
        public Stream TemporaryStream
        {
            get
            {
                return temporaryStream;
            }
        }

        /// <summary>
        /// Writes all three sections and then closes every writer, so each call opens its files
        /// again. With bAppend true the files are opened for appending; otherwise they are
        /// overwritten. Any SystemException, including the ArgumentNullException raised for a
        /// missing data package, setup or settings, comes out as CSVDataExportException.
        /// </summary>
        public bool ExporttoCSV(bool bAppend)
        {
            try
            {
                // Stored before the sections run, because the section writers read it when they
                // open the side file.
                bAppendMode = bAppend;
                if (this.dataPackage != null && this.setupPackage != null && exportOptions != null)
                {
                    // Both calls must come before CreateStreamWriter: the file name takes its
                    // extension from SetDelimiter, and GetFormattedData uses the quote marks.
                    SetDelimiter();
                    SetQuotation();

                    if (CreateStreamWriter(bAppend))
                    {
                        // The sections are written in this fixed order. With redirection the first
                        // two may go to the side file, while the third always goes to the main
                        // file.
                        WriteIdentificationSectionData();
                        WriteSetupDataSection();
                        WriteMeasurementdataSection();
                        // The finally block calls Close again. By then every writer field is null,
                        // so the second call does nothing.
                        Close();
                    }
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
            catch (SystemException e)
            {
                // Wraps the exception so that callers see one exception type; exceptions not
                // derived from SystemException pass through unwrapped.
                throw new CSVDataExportException(e);
            }
            finally
            {
                // A failed export releases its files as well.
                Close();
            }
            // Returned once the export finishes without an exception.
            return true;
        }

        /// <summary>
        /// Runs the same three sections as ExporttoCSV. Instead of closing the main writer it
        /// flushes it and returns TemporaryStream, which holds the text only when FileName equals
        /// ToStreamString. The main writer and the MemoryStream under it stay open, and a reader
        /// must seek the stream back to its start before reading.
        /// </summary>
        public MemoryStream ExporttoStream(bool bAppend)
        {
            try
            {

                bAppendMode = bAppend;
                if (this.dataPackage != null && this.setupPackage != null && exportOptions != null)
                {
                    SetDelimiter();
                    SetQuotation();

                    if (CreateStreamWriter(bAppend))
                    {
                        WriteIdentificationSectionData();
                        WriteSetupDataSection();
                        WriteMeasurementdataSection();
                        // The writer buffers its output, so it must be flushed before the
                        // MemoryStream holds the text. The writer is left open so the returned
                        // stream stays usable, and the stream's position is left at the end of the
                        // written data. The side file's writer is closed, as Close() does, so the
                        // file holds its rows and the next export opens it again.
                        csvStream.Flush();
                        if (redirectionStream != null)
                        {
                            redirectionStream.Close();
                            redirectionStream = null;
                            bRedirectionExists = false;
                        }
                        // For a file path this returns whatever TemporaryStream held before, which
                        // is null if no in-memory export has run on this instance.
                        return this.temporaryStream;
                    }
                }
                else
                {
                    // Raised inside the try, so the catch below reports it as
                    // CSVDataExportException.
                    throw new ArgumentNullException();
                }
            }
            catch (SystemException e)
            {
                throw new CSVDataExportException(e);
            }
            // Reached only when CreateStreamWriter reports that it has no writer.
            return null;

        }

        /// <summary>
        /// Example: DelimiterTab sets the delimiter to a tab and fileExtension to ".txt", so
        /// FileName "run1" becomes "run1.txt".
        /// </summary>
        private void SetDelimiter()
        {
            EDelimiter delimiterType = exportOptions.Delimiter;
            switch (delimiterType)
            {
                case EDelimiter.DelimiterComma:
                    delimiter = ",";
                    fileExtension = ".csv";
                    break;

                case EDelimiter.DelimiterSpace:
                    delimiter = " ";
                    fileExtension = ".prn";
                    break;

                case EDelimiter.DelimiterTab:
                    delimiter = "\t";
                    fileExtension = ".txt";
                    break;

                // Unknown values fall back to a comma but leave fileExtension untouched.
                default:
                    delimiter = ",";
                    break;
            }
        }

        /// <summary>
        /// Upper-cased with the invariant culture so that GetFileNameWithOutExtn can match the
        /// suffix without regard to letter case.
        /// </summary>
        private string GetExtension()
        {

            return this.fileExtension.ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// QuotationNone clears both marks; any value other than the three listed leaves the marks
        /// set by the previous export.
        /// </summary>
        private void SetQuotation()
        {
            EQuotation quotationType = exportOptions.Quotation;
            switch (quotationType)
            {
                case EQuotation.QuotationDouble:
                    prefixQuotation = prefixDefaultQuotation;
                    suffixQuotation = suffixDefaultQuotation;
                    break;

                case EQuotation.QuotationSingle:
                    prefixQuotation = "'";
                    suffixQuotation = "'";

                    break;
                case EQuotation.QuotationNone:
                    prefixQuotation = string.Empty;
                    suffixQuotation = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Opens the main writer unless one left open by an earlier ExporttoStream call is reused
        /// for append. A call with bAppend false always drops the held reference first, so a new
        /// writer is created. Errors are wrapped with the file name, and the result is true
        /// whenever a writer exists afterwards.
        /// </summary>
        private bool CreateStreamWriter(bool bAppend)
        {
            string strfilenameWithExtn;
            try
            {
                if (!bAppend)
                {
                    this.csvStream = null;
                }

                if (this.csvStream == null)
                {
                    if (fileName.Length > 0)
                    {
                        // An exact match only: "stream" in lower case would be written to a file
                        // named "stream" plus the extension.
                        if (fileName == ToStreamString)
                        {
                            // Each in-memory export without append gets a fresh MemoryStream,
                            // which replaces the one exposed by TemporaryStream.
                            this.temporaryStream = new MemoryStream();
                            this.csvStream = new StreamWriter(temporaryStream);
                        }
                        else
                        {
                            // Example: FileName "Data.CSV" with a comma gives "Data" + ".csv" =
                            // "Data.csv". FileName "Data.txt" with a comma gives "Data.txt.csv",
                            // because only the delimiter's own extension is stripped.
                            strfilenameWithExtn = GetFileNameWithOutExtn() + this.fileExtension;
                            // With append true the file is opened at its end and created if
                            // absent; with false it is truncated or created.
                            this.csvStream = new StreamWriter(strfilenameWithExtn, bAppend);
                            this.strIndexingFileName = strfilenameWithExtn;
                        }
                    }
                    else
                    {
                        // An empty FileName is rejected here, and the catch below wraps the error
                        // with the file name.
                        throw new ArgumentNullException("Invalid FileName");
                    }
                }
            }
            catch (SystemException e)
            {
                throw new CSVDataExportException(this.fileName, e);
            }
            return (csvStream == null) ? false : true;
        }

        /// <summary>
        /// Opens the side file for the current export. Its name is derived once per instance by
        /// CreateRedirectionFile, and errors are wrapped with that name.
        /// </summary>
        private bool CreateRedirectionStreamWriter(bool bAppend)
        {
            try
            {
                // Only the first call in each export opens the side file; Close() lets the next
                // export open it again. The identification and setup sections, when both
                // redirected, share that writer.
                if (!bRedirectionExists)
                {
                    // Runs before the writer is opened because the StreamWriter needs the name;
                    // after the first call it keeps the name already held.
                    CreateRedirectionFile();

                    // Drops the held reference when not appending, so that a new writer is created
                    // below.
                    if (!bAppend)
                    {
                        redirectionStream = null;
                    }

                    if (redirectionStream == null)
                    {
                        if (redirectionFileName.Length > 0)
                        {
                            // Example: FileName "run1.csv" with a comma gives the side file
                            // "run1-s.csv". Append follows the same flag as the main file.
                            redirectionStream = new StreamWriter(redirectionFileName, bAppend);
                            bRedirectionExists = true;
                        }
                        else
                        {
                            throw new ArgumentNullException("redirectionFileName", "Invalid FileName");
                        }
                    }
                }
            }
            catch (SystemException e)
            {
                throw new CSVDataExportException(redirectionFileName, e);
            }
            // Also returns true when the writer was already opened by an earlier section of this
            // export.
            return (redirectionStream == null) ? false : true;
        }

        /// <summary>
        /// Strips the delimiter's extension from FileName, ignoring letter case, so that callers
        /// can append the extension in its own case. A name with any other extension is returned as
        /// given.
        /// </summary>
        private string GetFileNameWithOutExtn()
        {
            string strextnReference = GetExtension();
            string strFileName = fileName;
            // When fileExtension is empty, EndsWith("") is true, Remove takes zero characters, and
            // the name comes back unchanged. When the suffix does not match, the name is returned
            // as it was given.
            bool bIgnorCaseMatch = strFileName.ToUpper(CultureInfo.InvariantCulture).EndsWith(strextnReference);
            if (bIgnorCaseMatch)
            {
                // Example: with "Run1.CSV" and ".CSV", nIndex is 8 - 4 = 4 and nCharCount is 4,
                // which leaves "Run1".
                int nIndex = fileName.Length - strextnReference.Length;
                int nCharCount = strextnReference.Length;
                strFileName = fileName.Remove(nIndex, nCharCount);//Insensitive remove.
            }
            return strFileName;

        }

        /// <summary>
        /// Builds the side file name only on the first call for the instance; later calls keep that
        /// name.
        /// </summary>
        private void CreateRedirectionFile()
        {
            try
            {
                if (redirectionFileName.Length <= 0)
                {
                    string strFileName = GetFileNameWithOutExtn();
                    // Example: FileName "scan.prn" with the space delimiter gives "scan" + "-s" +
                    // ".prn" = "scan-s.prn".
                    redirectionFileName = strFileName + strRedirectionSuffix + this.fileExtension;
                }
            }
            catch
            {
                // Any failure is rethrown as CSVDataExportException carrying the side file name
                // known at that point, without the original exception.
                throw new CSVDataExportException(redirectionFileName);
            }
        }

        /// <summary>
        /// Closes the main writer, then the side writer, then currentStream, clearing each field so
        /// that the next export opens new writers. Closing csvStream also closes the stream under
        /// it, so after ExporttoCSV the in-memory stream is closed.
        /// </summary>
        private void Close()
        {
            if (csvStream != null)
            {
                csvStream.Close();
                csvStream = null;
            }
            // bRedirectionExists is cleared together with the writer, so the next export opens the
            // side file again.
            if (redirectionStream != null)
            {
                redirectionStream.Close();
                redirectionStream = null;
                bRedirectionExists = false;
            }
            // currentStream refers to one of the writers already closed above, and closing a
            // StreamWriter a second time has no further effect.
            if (currentStream != null)
            {
                currentStream.Close();
                currentStream = null;
            }
        }

        /// <summary>
        /// Writes nothing when the section is off. Otherwise it points currentStream at the side
        /// file or the main file before writing; the setup section later sets currentStream again
        /// for itself.
        /// </summary>
        private void WriteIdentificationSectionData()
        {
            if (exportOptions.IdentificationSectionTurnOn)
            {
                if (exportOptions.IdentificationRedirectData)
                {
                    // The return value is not needed here: a failure to open throws, and on
                    // success redirectionStream is set.
                    CreateRedirectionStreamWriter(bAppendMode);
                    currentStream = redirectionStream;
                }
                else
                {
                    currentStream = csvStream;
                }
                WriteFormattedIdentificationSectionData();
            }
        }

        /// <summary>
        /// Writes the test, DUT and analysis parameters in that order, all to the target chosen
        /// here. If the section is on but every part is off, nothing is written.
        /// </summary>
        private void WriteSetupDataSection()
        {
            if (exportOptions.SetupDataSectionTurnOn)
            {
                if (exportOptions.SetupDataSectionRedirect)
                {
                    CreateRedirectionStreamWriter(bAppendMode);
                    currentStream = redirectionStream;
                }
                else
                {
                    currentStream = csvStream;
                }

                // Each part writes lines only when the setup actually carries such parameters; the
                // callees decide which setup kinds they accept.
                if (exportOptions.SetupDataSectionTestParameters)
                {
                    WriteFormattedTestParametersData();

                }
                if (exportOptions.SetupDataSectionDUTParameters)
                {
                    WriteFormattedDUTParameterData();
                }
                if (exportOptions.SetupDataSectionAnalysisSetup)
                {
                    WriteFormattedAnalysisParametersData();
                }
            }
        }

        /// <summary>
        /// Runs on every export, with no on/off option, and writes only to csvStream. The names
        /// must be arranged first, because WriteFormattedMeasurementData reads orderedDataNames.
        /// </summary>
        private void WriteMeasurementdataSection()
        {
            ArrangeDataNamesinDataDisplay();
            WriteFormattedMeasurementData();
        }

        /// <summary>
        /// Returns true as soon as any listed string is found anywhere in the value. Example: "Id
        /// Vg" contains a space, so it returns true even when the delimiter is a comma.
        /// </summary>
        private bool IsDelimiterOrNewLine(string strVal)
        {
            bool bRet = false;

            int nLen = delimitersAndNewLine.Length;

            for (int i = 0; i < nLen; i++)
            {
                if (strVal.IndexOf(delimitersAndNewLine[i]) >= 0)
                {
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }

        private bool IsNumeric(string strData)
        {
            bool bRet = true;
            try
            {
                 Convert.ToDouble(strData, CultureInfo.InvariantCulture);
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Numeric strings pass through unquoted. Text gets the configured quote marks; with
        /// quotation off, text that contains a comma, space, tab or newline still gets double
        /// quotes so that its cell stays whole. The result is trimmed after quoting, so only
        /// unquoted text loses outer spaces. Example: with QuotationNone, Vd Id becomes "Vd Id"
        /// with quotes, while Vd stays as it is.
        /// </summary>
        private string GetFormattedData(string strData)
        {
            string strModified = strData;
            if (!IsNumeric(strData))
            {
                if (exportOptions.Quotation != EQuotation.QuotationNone)
                {
                    strModified = prefixQuotation + strData + suffixQuotation;
                }
                else
                {
                    if (IsDelimiterOrNewLine(strData))
                    {
                        strModified = prefixDefaultQuotation + strData + suffixDefaultQuotation;
                    }
                }
            }
            return strModified.Trim();
        }

        /// <summary>
        /// Writes one line of tag, delimiter and value for each enabled item. The case numbers tie
        /// each position in the returned tag array to one item. Items that are switched off,
        /// positions past 9, and names belonging to the other setup kind leave strTmp empty and so
        /// write no line.
        /// </summary>
        private void WriteFormattedIdentificationSectionData()
        {
            // Identification
            string strTmp = string.Empty;

            string strdata = string.Empty;

            string[] tagNames = CSVDataExportTraits.GetAllIdentificationSectionTagNames(false);

            int nLen = tagNames.Length;
            bool bIgnoreWrite = false;
            for (int i = 0; i < nLen; i++)
            {
                switch (i)
                {
                    case 0: // Title
                        if (exportOptions.IdentificationSetupTitle)
                        {
                            strdata = GetFormattedData(setupPackage.Title);
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 1:
                        if (exportOptions.IdentificationClassicTestName) //ClassicTestName
                        {
                            // A classic name is written only for a PrimitiveTestSetup and an
                            // application name only for an ApplicationTestSetup, so at most one of
                            // the two lines appears.
                            if (setupPackage.GetSetup() is PrimitiveTestSetup)
                            {
                                strdata = GetFormattedData((setupPackage.GetSetup() as PrimitiveTestSetup).Name);
                                strTmp = tagNames[i] + delimiter + strdata;
                            }
                            else
                            {
                                bIgnoreWrite = true;
                            }
                        }
                        break;

                    case 2:
                        if (exportOptions.IdentificationApplicationTestName) // ApplicationTestName
                        {
                            if (setupPackage.GetSetup() is ApplicationTestSetup)
                            {
                                strdata = GetFormattedData((setupPackage.GetSetup() as ApplicationTestSetup).Name);
                                strTmp = tagNames[i] + delimiter + strdata;
                            }
                            else
                            {
                                bIgnoreWrite = true;
                            }

                        }
                        break;

                    case 3: // TestDate
                        if (exportOptions.IdentificationTestDate)
                        {
                            // Date and time both come from the same record time value; GetMetaData
                            // splits it.
                            strdata = GetFormattedData(this.GetMetaData("TestRecord.Date"));
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 4: // TestTime
                        if (exportOptions.IdentificationTestTime)
                        {
                            strdata = GetFormattedData(this.GetMetaData("TestRecord.Time"));
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 5: // DeviceId
                        if (exportOptions.IdentificationDeviceID) 
                        {
                            strdata = GetFormattedData(this.GetMetaData("TestRecord.TestTarget"));
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 6: // RepeatCount
                        if (exportOptions.IdentificationCount)
                        {
                            strdata = GetFormattedData(this.GetMetaData("TestRecord.IterationIndex"));
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 7: // Flag
                        if (exportOptions.IdentificationFlags) 
                        {
                            strdata = GetFormattedData(this.GetMetaData("TestRecord.Flag"));
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 8: //  Comments
                        if (exportOptions.IdentificationRemarks)
                        {
                            strdata = GetFormattedData(this.GetMetaData("TestRecord.Remarks"));
                            strTmp = tagNames[i] + delimiter + strdata;
                        }
                        break;

                    case 9: // Parameters
                        // Both options must be on; with either one off, this position writes
                        // nothing.
                        if (exportOptions.IdentificationParameters)
                        {
                            if (exportOptions.IsExportParameters)
                            {
                                strdata = GetFormattedData(this.GetMetaData("TestRecord.Parameters"));
                                strTmp = tagNames[i] + delimiter + strdata;
                            }
                        }
                        break;
                }

                // Lines go to currentStream, which WriteIdentificationSectionData pointed at the
                // main writer or the side writer.
                if (!bIgnoreWrite)
                {
                    if (strTmp.Length > 0)
                        currentStream.WriteLine(strTmp);
                }
                // Reset at the end of each pass so that a later position that is switched off
                // cannot write the previous item's line again.
                strTmp = string.Empty;
                strdata = string.Empty;
                bIgnoreWrite = false;
            }
        }

        /// <summary>
        /// Finds the first metadata parameter whose name equals paramName and returns its value as
        /// text; a missing parameter or a null value gives an empty result. Date and time requests
        /// are parsed from RecordTime, so a missing or unparsable record time makes DateTime.Parse
        /// throw, and the export reports that as CSVDataExportException.
        /// </summary>
        private string GetMetaData(string paramName)
        {
            string strRet = string.Empty;
            string strTmp = string.Empty;

            int nParameterCount = dataPackage.MetaData.Parameters.Count;
            int nDateTimePart = 0;

            // Date and time are both read from the single RecordTime parameter and then split by
            // the part chosen here.
            if (paramName == "TestRecord.Time")
            {
                // 1 selects the time part and 2 the date part in the switch below.
                paramName = "TestRecord.RecordTime";
                nDateTimePart = 1;

            }
            else if (paramName == "TestRecord.Date")
            {
                paramName = "TestRecord.RecordTime";
                nDateTimePart = 2;
            }

            for (int i = 0; i < nParameterCount; i++)
            {
                // Uses exact ordinal equality, and only the first match is used.
                if (paramName == dataPackage.MetaData.Parameters[i].Name)
                {
                    object paramValue = dataPackage.MetaData.Parameters[i].GetValue();
                    if (paramValue != null)
                    {
                        strTmp = paramValue.ToString();
                    }
                    break;
                }
            }

            // Case 0 keeps the raw text for every other parameter.
            switch (nDateTimePart)
            {
                case 0:
                    strRet = strTmp;
                    break;

                case 1:
                    strRet = GetTime(strTmp);
                    break;

                case 2:
                    strRet = GetDate(strTmp);
                    break;
            }

            return strRet;
        }

        /// <summary>
        /// Parses with the invariant culture but formats with ToShortDateString, which uses the
        /// current culture's short date pattern, so the written date depends on the machine's
        /// settings.
        /// </summary>
        private string GetDate(string strdateTime)
        {
            DateTime dt = System.DateTime.Parse(strdateTime, CultureInfo.InvariantCulture);
            string strdate = dt.Date.ToShortDateString();
            return strdate;
        }

        /// <summary>
        /// TimeOfDay.ToString gives the standard TimeSpan form, for example 14:05:09, with seven
        /// fractional digits added when the time has fractions of a second.
        /// </summary>
        private string GetTime(string strdateTime)
        {
            DateTime dt = System.DateTime.Parse(strdateTime, CultureInfo.InvariantCulture);
            string strTime = dt.TimeOfDay.ToString();
            return strTime;
        }

        /// <summary>
        /// A repeated name keeps its first position in the list, and the later value is added to the
        /// same line after the earlier one.
        /// </summary>
        private void AddValue(ref ArrayList parameters, string targetName, object targetValue)
        {
            // Looks for an entry with the same name using the culture-sensitive CompareTo and adds
            // one at the end if none exists. It then converts the value with the invariant culture
            // and stores it formatted.
            ParameterInfo param = null;
            int count = parameters.Count;
            bool found = false;
            string strValue = string.Empty;
            for (int i = 0; i < count; i++)
            {
                param = parameters[i] as ParameterInfo;
                if (param.Name.CompareTo(targetName) == 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                param = new ParameterInfo();
                param.Name = targetName;
                parameters.Add(param);
            }

            try
            {
                // A null value gives an empty string here, and a double such as 0.001 becomes
                // "0.001" whatever the machine's culture.
                strValue = Convert.ToString(targetValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Fallback, used only when the invariant conversion throws.
                strValue = targetValue.ToString();
            }

            // Convert gives "True" or "False", which are lowered to "true" or "false".
            if (targetValue is System.Boolean)
            {
                strValue = strValue.ToLower();
            }
            else if (targetValue is System.Double)
            {
                // NaN and infinities are written as an empty value rather than as their text
                // names.
                if (IsNanOrInfinity(targetValue))
                {
                    strValue = string.Empty;
                }
            }
            // Assigns rather than appends, so for a repeated name the entry keeps its first
            // position and holds the last value given.
            param.Value = GetFormattedData(strValue);
        }

        /// <summary>
        /// Used by AddValue after it has checked that the value is a double, so the conversion only
        /// unboxes it; the double overload below serves the measurement writers.
        /// </summary>
        private bool IsNanOrInfinity(object targetValue)
        {
            bool bRet = false;

            double dVal = Convert.ToDouble(targetValue, CultureInfo.InvariantCulture);
            if (Double.IsInfinity(dVal) || Double.IsNaN(dVal))
            {
                bRet = true;
            }

            return bRet;
        }

        private bool IsNanOrInfinity(double dbValue)
        {
            bool bRet = false;

            if (Double.IsInfinity(dbValue) || Double.IsNaN(dbValue))
            {
                bRet = true;
            }

            return bRet;
        }


        /// <summary>
        /// DUT parameters are read only from an ApplicationTestSetup; other setup kinds write
        /// nothing here.
        /// </summary>
        private void WriteFormattedDUTParameterData()
        {
            if (setupPackage.GetSetup() is ApplicationTestSetup)
            {
                ApplicationTestSetup appTestSetup = setupPackage.GetSetup() as ApplicationTestSetup;
                ParameterReadOnlyCollection dutParameters = appTestSetup.DutParameters;
                if (dutParameters != null)
                {
                    // This tag and a delimiter prefix each value line when tag information is on.
                    string strTmp = CSVDataExportTraits.GetDUTParameterTagName(false) + delimiter;
                    WriteFormattedParameters(dutParameters, strTmp);
                }
            }
        }

        /// <summary>
        /// Both setup kinds carry test parameters. Any other kind, or a null collection, writes
        /// nothing.
        /// </summary>
        private void WriteFormattedTestParametersData()
        {
            ParameterReadOnlyCollection testParameters = null;
            object o = setupPackage.GetSetup();
            if (o is ApplicationTestSetup)
            {
                ApplicationTestSetup appTestSetup = o as ApplicationTestSetup;
                testParameters = appTestSetup.TestParameters;
            }
            else if (o is PrimitiveTestSetup)
            {
                PrimitiveTestSetup pTestSetup = o as PrimitiveTestSetup;
                testParameters = pTestSetup.TestParameters;
            }

            if (testParameters != null)
            {
                string strTmp = CSVDataExportTraits.GetTestParameterTagName(false) + delimiter;
                WriteFormattedParameters(testParameters, strTmp);
            }
        }

        /// <summary>
        /// Collapses repeated names through AddValue, then writes one line per remaining parameter
        /// in first-seen order. Only the formatted value is written, never the parameter's name.
        /// Example: with tag information on, a comma and double quotes, the values 1 and x y give
        /// the lines tag,1 and tag,"x y".
        /// </summary>
        private void WriteFormattedParameters(ParameterReadOnlyCollection parameters, string strTag)
        {
            string paramData = string.Empty;
            Parameter param = null;
            int count = parameters.Count;

            ArrayList paramlist = new ArrayList();
            string name = string.Empty;
            object value = null;
            for (int i = 0; i < count; i++)
            {
                param = parameters[i];
                name = param.Name;
                value = param.GetValue();
                this.AddValue(ref paramlist, name, value);
            }

            // With tag information off, each line holds the value alone.
            if (exportOptions.SetupDataSectionTagInformation)
            {
                int nCount = paramlist.Count;
                for (int i = 0; i < nCount; i++)
                {
                    paramData = (paramlist[i] as ParameterInfo).Value;
                    currentStream.Write(strTag);
                    currentStream.WriteLine(paramData);
                }
            }
            else
            {
                int nCount = paramlist.Count;
                for (int i = 0; i < nCount; i++)
                {
                    paramData = (paramlist[i] as ParameterInfo).Value;
                    currentStream.WriteLine(paramData);
                }
            }
        }

        /// <summary>
        /// Analysis parameters come from the measurement data, not from the test setup. A missing
        /// analysis setup or parameter list writes nothing.
        /// </summary>
        private void WriteFormattedAnalysisParametersData()
        {
            if (this.dataPackage != null)
            {
                AnalysisSetup analysisSetup = this.dataPackage.AnalysisSetup;
                if (analysisSetup != null)
                {
                    ParameterReadOnlyCollection analysisParameters = analysisSetup.Parameters;
                    if (analysisParameters != null)
                    {
                        string strTmp = CSVDataExportTraits.GetAnalysisParameterTagName(false) + delimiter;
                        WriteFormattedParameters(analysisParameters, strTmp);
                    }
                }
            }

        }

        /// <summary>
        /// Writes each data vector as one line: optional dimension, name and unit cells, then its
        /// values across the line. The number of values per line is taken from the first vector, so
        /// every vector needs at least that many points, and extra points are not written. Example
        /// with a comma, names and units on and quotation off: vector Vg in V with points 0, 0.5
        /// and 1 gives Vg,V,0,0.5,1.
        /// </summary>
        private void WriteColumnWiseFormattedValues(DataVectorCollection dataVectors)
        {
            string strData = string.Empty;
            DataReadOnlyCollection dataVector = null;
            int nColumnCount = dataVectors.Count;
            string strTmp = string.Empty;
            string strTag = string.Empty;
            int nRows = 0;

            // An empty collection leaves nRows at 0; the tag line then holds a single value tag
            // and no data lines follow.
            if (nColumnCount > 0)
            {
                nRows = dataVectors[0].Data.Count;
            }

            if (exportOptions.MeasurementDataSectionTagInformation)
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    strTag = CSVDataExportTraits.GetDimension1TagName() + delimiter + CSVDataExportTraits.GetDimension2TagName() + delimiter;
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    strTag += CSVDataExportTraits.GetDataNamesTagName(false) + delimiter;
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    strTag += CSVDataExportTraits.GetDataUnitTagName(false) + delimiter;
                }
                string strValue = CSVDataExportTraits.GetDataValueTagName(false);
                // Gives one value tag per point, matching the data cells below: for three points
                // the loop adds two tags with delimiters and the line ends with a third.
                for (int i = 0; i < nRows - 1; i++)
                {
                    strTag += strValue + delimiter;
                }
                strTag += strValue;

                // Written to csvStream even when the other sections were redirected.
                this.csvStream.WriteLine(strTag);
            }

            for (int i = 0; i < nColumnCount; i++)
            {
                dataVector = dataVectors[i].Data;
                strTmp = string.Empty;
                int nLastRowIndex = nRows - 1;
                for (int j = 0; j < nRows; j++)
                {
                    double dblTmp = dataVector[j].Value;
                    string data = string.Empty;
                    // NaN and infinities leave an empty cell, but the delimiter still follows, so
                    // later cells keep their places.
                    if (IsNanOrInfinity(dblTmp))
                    {
                        data = string.Empty; 
                    }
                    else
                    {
                        data = dblTmp.ToString(CultureInfo.InvariantCulture);
                    }
                    // No delimiter follows the last value, so the line has no trailing separator.
                    if (j == nLastRowIndex)
                    {
                        strTmp += data; 
                    }
                    else
                    {
                        strTmp += data + delimiter;
                    }
                }
                strData = string.Empty;

                // Dimension cells are formatted with the invariant culture.
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    strData = dataVectors[i].Dimension1.ToString(CultureInfo.InvariantCulture) + delimiter + dataVectors[i].Dimension2.ToString(CultureInfo.InvariantCulture) + delimiter;
                }

                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    strData += GetFormattedData(dataVectors[i].Name) + delimiter;
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    strData += GetFormattedData(dataVectors[i].PhysicalUnit) + delimiter;
                }
                strData += strTmp;

                this.csvStream.WriteLine(strData);
            }
        }

        /// <summary>
        /// Cuts each vector into blocks of Dimension1 points and writes one line per block, going
        /// block by block across all vectors: block 1 of every vector, then block 2, and so on.
        /// Both dimensions come from the first vector. Example: Dimension1 3, Dimension2 2 and six
        /// points give one line for points 0 to 2 and one for points 3 to 5.
        /// </summary>
        private void WriteColumnWiseFormattedValues2Dimensional(DataVectorCollection dataVectors)
        {
            if (dataVectors == null)
            {
                return;
            }
            if (dataVectors.Count <= 0)
            {
                return;
            }
            string strData = string.Empty;
            DataReadOnlyCollection dataVector = null;
            int nColumnCount = dataVectors.Count;
            string strTmp = string.Empty;
            string strTag = string.Empty;
            int nRows = 0;

            // Dimension1 must be above zero whenever there are points, because it is the divisor
            // in the block test below.
            int nDim1 = dataVectors[0].Dimension1;
            int nDim2 = dataVectors[0].Dimension2;


            if (nColumnCount > 0)
            {
                nRows = dataVectors[0].Data.Count;
            }

            if (exportOptions.MeasurementDataSectionTagInformation)
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    strTag = CSVDataExportTraits.GetDimension1TagName() + delimiter + CSVDataExportTraits.GetDimension2TagName() + delimiter;
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    strTag += CSVDataExportTraits.GetDataNamesTagName(false) + delimiter;
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    strTag += CSVDataExportTraits.GetDataUnitTagName(false) + delimiter;
                }
                string strValue = CSVDataExportTraits.GetDataValueTagName(false);
                // The header holds Dimension1 value tags, one per point in a block.
                for (int i = 0; i < nDim1 - 1; i++)
                {
                    strTag += strValue + delimiter;
                }
                strTag += strValue;

                this.csvStream.WriteLine(strTag);
            }

            for (int j = 0; j < nDim2; j++)
            {
                for (int i = 0; i < nColumnCount; i++)
                {
                    dataVector = dataVectors[i].Data;
                    strTmp = string.Empty;
                    // Starts at the first point of block j. If that lies past the last point, the
                    // loop does not run and this vector gets no line for that block.
                    for (int k = j * nDim1; k < nRows; k++)
                    {
                        double dblval = dataVector[k].Value;
                        string data = string.Empty;

                        if (IsNanOrInfinity(dblval))
                        {
                            data = string.Empty;
                        }
                        else
                        {
                            data = dblval.ToString(CultureInfo.InvariantCulture);
                        }
                        
                        // Ends the line at the end of a block or at the last point, so a shorter
                        // final block still gets its line. Example: with Dimension1 3 and five
                        // points, lines end at k = 2 and k = 4.
                        if ((k + 1) % nDim1 == 0 || (k + 1) == nRows)
                        {
                            strTmp += data;
                            strData = string.Empty;
                            if (exportOptions.MeasurementDataSectionDimensions)
                            {
                                // The second dimension cell is the 1-based block number, not the
                                // vector's own Dimension2.
                                strData = dataVectors[i].Dimension1.ToString(CultureInfo.InvariantCulture) + delimiter + (j+1).ToString() + delimiter;
                            }

                            if (exportOptions.MeasurementDataSectionDatanames)
                            {
                                strData += GetFormattedData(dataVectors[i].Name) + delimiter;
                            }
                            if (exportOptions.MeasurementDataSectionDataUnits)
                            {
                                strData += GetFormattedData(dataVectors[i].PhysicalUnit) + delimiter;
                            }
                            strData += strTmp;

                            this.csvStream.WriteLine(strData);
                            strData = string.Empty;
                            data = string.Empty;
                            strTmp = string.Empty;
                            break;
                        }

                        // Points before the end of the block are followed by a delimiter.
                        strTmp += data + delimiter;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each vector as a column: header lines for dimensions, names and units, then one
        /// line per point index holding that point of every vector. The line count comes from the
        /// first vector, so every vector needs at least that many points. A data line that comes
        /// out empty is skipped, which happens with a single column whose value is NaN or infinite.
        /// </summary>
        private void WriteRowWiseFormattedValues(DataVectorCollection dataVectors)
        {
            if (dataVectors == null)
            {
                return;
            }
            int nColumns = dataVectors.Count;
            string strDimension1Row = string.Empty;
            string strDimension2Row = string.Empty;
            string strDataNamesRow = string.Empty;
            string strDataUnitsRow = string.Empty;
            string strTmp = string.Empty;
            // This is -1 when there are no vectors, so no cell counts as last; the loop below does
            // not run in that case anyway.
            int nLastColumnIndex = nColumns - 1;
            for (int i = 0; i < nColumns; i++)
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    if (i == nLastColumnIndex)
                    {
                        strDimension1Row += dataVectors[i].Dimension1.ToString(CultureInfo.InvariantCulture);
                        strDimension2Row += dataVectors[i].Dimension2.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        strDimension1Row += dataVectors[i].Dimension1.ToString(CultureInfo.InvariantCulture) + delimiter;
                        strDimension2Row += dataVectors[i].Dimension2.ToString(CultureInfo.InvariantCulture) + delimiter;
                    }
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    if (i == nLastColumnIndex)
                    {
                        strDataNamesRow += GetFormattedData(dataVectors[i].Name);
                    }
                    else
                    {
                        strDataNamesRow += GetFormattedData(dataVectors[i].Name) + delimiter;
                    }
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    if (i == nLastColumnIndex)
                    {
                        strDataUnitsRow += GetFormattedData(dataVectors[i].PhysicalUnit);
                    }
                    else
                    {
                        strDataUnitsRow += GetFormattedData(dataVectors[i].PhysicalUnit) + delimiter;
                    }
                }
            }

            // With tag information on, the tag name leads each header line; without it, the lines
            // hold the values alone.
            if (exportOptions.MeasurementDataSectionTagInformation)
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    strTmp = CSVDataExportTraits.GetDimension1TagName() + delimiter + strDimension1Row;
                    this.csvStream.WriteLine(strTmp);
                    strTmp = CSVDataExportTraits.GetDimension2TagName() + delimiter + strDimension2Row;
                    this.csvStream.WriteLine(strTmp);
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    strTmp = CSVDataExportTraits.GetDataNamesTagName(false) + delimiter + strDataNamesRow;
                    this.csvStream.WriteLine(strTmp);
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    strTmp = CSVDataExportTraits.GetDataUnitTagName(false) + delimiter + strDataUnitsRow;
                    this.csvStream.WriteLine(strTmp);
                }
            }
            else
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    this.csvStream.WriteLine(strDimension1Row);
                    this.csvStream.WriteLine(strDimension2Row);
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    this.csvStream.WriteLine(strDataNamesRow);
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    this.csvStream.WriteLine(strDataUnitsRow);
                }
            }
            // With no vectors, only the header lines are written.
            if (nColumns > 0)
            {
                int nRows = dataVectors[0].Data.Count;
                for (int j = 0; j < nRows; j++)
                {
                    string data = string.Empty;
                    string strdata = string.Empty;

                    for (int i = 0; i < nColumns; i++)
                    {
                        double dblval = dataVectors[i].Data[j].Value;
                        if (IsNanOrInfinity(dblval))
                        {
                            strdata = string.Empty;
                        }
                        else
                        {
                            strdata = dblval.ToString(CultureInfo.InvariantCulture);
                        }
                        if (i == nLastColumnIndex)
                        {
                            data += strdata;
                        }
                        else
                        {
                            data += strdata + delimiter;
                        }
                    }
                    // Example: two columns whose values are 1 and NaN give "1,", which is written;
                    // a single column holding NaN gives an empty line, which is skipped.
                    if (data.Length > 0)
                    {
                        if (exportOptions.MeasurementDataSectionTagInformation)
                        {
                            // The value tag leads each data line when tag information is on.
                            strTmp = CSVDataExportTraits.GetDataValueTagName(false) + delimiter + data;
                        }
                        else
                        {
                            strTmp = data;
                        }

                        this.csvStream.WriteLine(strTmp);
                    }
                }
            }
        }

        /// <summary>
        /// Spreads each vector over Dimension2 column groups of Dimension1 rows, taking both
        /// dimensions from the first vector. Columns run block by block, each block holding one
        /// column per vector, and the header cells repeat for each block with the block number as
        /// the second dimension. Example: Dimension1 3, Dimension2 2 and vectors A and B of six
        /// points give row 0 as A[0], B[0], A[3], B[3] and row 1 as A[1], B[1], A[4], B[4].
        /// </summary>
        private void WriteRowWiseFormattedValues2Dimensional(DataVectorCollection dataVectors)
        {
            if (dataVectors == null)
            {
                return;
            }
            if (dataVectors.Count <= 0)
            {
                return;
            }

            int nColumns = dataVectors.Count;
            string strDimension1Row = string.Empty;
            string strDimension2Row = string.Empty;
            string strDataNamesRow = string.Empty;
            string strDataUnitsRow = string.Empty;
            string strTmp = string.Empty;
            int nLastColumnIndex = nColumns - 1;
            
            int nDim1 = dataVectors[0].Dimension1;
            int nDim2 = dataVectors[0].Dimension2;
            
            // j counts blocks from 1, so it can be written directly as the block number in the
            // dimension 2 row.
            for (int j = 1; j < nDim2 + 1; j++)
            {
                for (int i = 0; i < nColumns; i++)
                {
                    if (exportOptions.MeasurementDataSectionDimensions)
                    {
                        // Only the very last cell, for the last vector in the last block, has no
                        // delimiter after it.
                        if (i == nLastColumnIndex && j == nDim2)
                        {
                            strDimension1Row += dataVectors[i].Dimension1.ToString(CultureInfo.InvariantCulture);
                            strDimension2Row += j.ToString();
                        }
                        else
                        {
                            strDimension1Row += dataVectors[i].Dimension1.ToString(CultureInfo.InvariantCulture) + delimiter;
                            strDimension2Row += j.ToString() + delimiter;
                        }
                    }
                    if (exportOptions.MeasurementDataSectionDatanames)
                    {
                        if (i == nLastColumnIndex && j == nDim2)
                        {
                            strDataNamesRow += GetFormattedData(dataVectors[i].Name);
                        }
                        else
                        {
                            strDataNamesRow += GetFormattedData(dataVectors[i].Name) + delimiter;
                        }
                    }
                    if (exportOptions.MeasurementDataSectionDataUnits)
                    {
                        if (i == nLastColumnIndex && j == nDim2)
                        {
                            strDataUnitsRow += GetFormattedData(dataVectors[i].PhysicalUnit);
                        }
                        else
                        {
                            strDataUnitsRow += GetFormattedData(dataVectors[i].PhysicalUnit) + delimiter;
                        }
                    }
                }
            }

            if (exportOptions.MeasurementDataSectionTagInformation)
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    strTmp = CSVDataExportTraits.GetDimension1TagName() + delimiter + strDimension1Row;
                    this.csvStream.WriteLine(strTmp);
                    strTmp = CSVDataExportTraits.GetDimension2TagName() + delimiter + strDimension2Row;
                    this.csvStream.WriteLine(strTmp);
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    strTmp = CSVDataExportTraits.GetDataNamesTagName(false) + delimiter + strDataNamesRow;
                    this.csvStream.WriteLine(strTmp);
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    strTmp = CSVDataExportTraits.GetDataUnitTagName(false) + delimiter + strDataUnitsRow;
                    this.csvStream.WriteLine(strTmp);
                }
            }
            else
            {
                if (exportOptions.MeasurementDataSectionDimensions)
                {
                    this.csvStream.WriteLine(strDimension1Row);
                    this.csvStream.WriteLine(strDimension2Row);
                }
                if (exportOptions.MeasurementDataSectionDatanames)
                {
                    this.csvStream.WriteLine(strDataNamesRow);
                }
                if (exportOptions.MeasurementDataSectionDataUnits)
                {
                    this.csvStream.WriteLine(strDataUnitsRow);
                }
            }
            if (nColumns > 0)
            {
                int nRows = dataVectors[0].Data.Count;
                // One line per position within a block, Dimension1 lines in all.
                for (int j = 0; j < nDim1; j++)
                {
                    string data = string.Empty;
                    string strdata = string.Empty;
                    int k = 0;
                    for (int l = 0; l < nDim2; l++)
                    {

                        for (int i = 0; i < nColumns; i++)
                        {

                            // Position j of block l. Example: with Dimension1 3, row 1 of the
                            // second block (l = 1) reads point 4.
                            k = j + l * nDim1;
                            // Positions past the first vector's point count give empty cells, so a
                            // short final block still keeps the column layout.
                            if (k >= nRows)
                            {
                                strdata = string.Empty;
                            }
                            else
                            {
                                double dblval = dataVectors[i].Data[k].Value;

                                if (IsNanOrInfinity(dblval))
                                {
                                    strdata = string.Empty;
                                }
                                else
                                {
                                    strdata = dblval.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            if (i == nLastColumnIndex && l == nDim2 - 1)
                            {
                                data += strdata;
                            }
                            else
                            {
                                data += strdata + delimiter;
                            }
                        }
                    }
                    // With a Dimension2 of zero nothing is added, so the line stays empty and is
                    // skipped.
                    if (data.Length > 0)
                    {
                        if (exportOptions.MeasurementDataSectionTagInformation)
                        {
                            strTmp = CSVDataExportTraits.GetDataValueTagName(false) + delimiter + data;
                        }
                        else
                        {
                            strTmp = data;
                        }

                        this.csvStream.WriteLine(strTmp);
                    }
                }
            }
        }

        /// <summary>
        /// Turns orderedDataNames into a collection of the matching data vectors, then hands it to
        /// one of four writers chosen by the orientation and the two-dimensional option. An
        /// orientation other than row or column writes no measurement data.
        /// </summary>
        private void WriteFormattedMeasurementData()
        {
            if (this.dataPackage != null)
            {
                DataVectorReadOnlyCollection dataVectors = this.dataPackage.DataVectors;
                // ArrayList.ToArray with a string type throws InvalidCastException if any entry is
                // not a string, so FunctionDataNames must hold only strings.
                string[] dataNames = (string[])orderedDataNames.ToArray(typeof(string));
                int nLen = dataNames.Length;
                DataVectorCollection orderedDVC = new DataVectorCollection();
                DataVector dv = null;
                for (int i = 0; i < nLen; i++)
                {
                    // Names with no matching vector are skipped. A name listed in two categories
                    // maps to the same vector, which the Contains check adds only once. Example:
                    // the names Vg, Id, Id, Ig give the columns Vg, Id, Ig.
                    dv = GetDataVectorByName(dataVectors, dataNames[i]);
                    if (dv != null)
                    {
                        if (!orderedDVC.Contains(dv))
                        {
                            orderedDVC.Add(dv);
                        }
                    }
                }

                switch (exportOptions.DataValueOrientation)
                {
                    case EOrientation.OrientationRow:
                        if (exportOptions.MeasurementDataSectionTwoDimensionalArray)
                        {
                            WriteRowWiseFormattedValues2Dimensional(orderedDVC);
                        }
                        else
                        {
                            WriteRowWiseFormattedValues(orderedDVC);
                        }
                        break;

                    case EOrientation.OrientationColumn:
                        if (exportOptions.MeasurementDataSectionTwoDimensionalArray)
                        {
                            WriteColumnWiseFormattedValues2Dimensional(orderedDVC);
                        }
                        else
                        {
                            WriteColumnWiseFormattedValues(orderedDVC);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads every analysis parameter, and for each one whose name is a data display tag, keeps
        /// its value as a data name in that tag's list; it then builds the final order. Example: a
        /// parameter named by the X axis tag with the value Vg puts Vg into the X list. Without an
        /// analysis setup or parameter list, SortDataNames is not called, so orderedDataNames stays
        /// empty and FunctionDataNames is not used.
        /// </summary>
        private void ArrangeDataNamesinDataDisplay()
        {
            // Names collected by an earlier export are dropped, so each export follows its own
            // data and display options.
            this.dataDisplayXDataNames.Clear();
            this.dataDisplayYDataNames.Clear();
            this.dataDisplayListDataNames.Clear();
            this.dataDisplayScalarDataNames.Clear();
            this.orderedDataNames.Clear();
            if (this.dataPackage != null)
            {
                AnalysisSetup analysisSetup = this.dataPackage.AnalysisSetup;
                if (analysisSetup != null)
                {
                    ParameterReadOnlyCollection analysisParameters = analysisSetup.Parameters;
                    if (analysisParameters != null)
                    {
                        int nCount = analysisParameters.Count;
                        string name = string.Empty;
                        object value = null;
                        string dataValue = string.Empty;
                        Parameter param = null;
                        for (int i = 0; i < nCount; i++)
                        {
                            param = analysisParameters[i];
                            name = param.Name;
                            value = param.GetValue();
                            try
                            {
                                // Values are converted with the invariant culture, and a null
                                // value gives an empty name.
                                dataValue = Convert.ToString(value,CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                dataValue = value.ToString();
                            }
                            // The parameter name chooses the list, and the value text is the data
                            // name stored there.
                            this.InsertValidatedDataName(name, dataValue);
                        }

                        // Runs once, after all parameters have been placed in the four lists.
                        SortDataNames();
                    }
                }
            }
        }

        /// <summary>
        /// Checks the four categories in turn and adds the data name to the first one whose tag
        /// equals parameterName. A parameter that is not a display tag is ignored.
        /// </summary>
        private void InsertValidatedDataName(string parameterName, string dataName)
        {
            for (int nIndex = 0; nIndex < nDataDisplayDataNameCategories; nIndex++)
            {
                bool bRetStatus = this.IsIndexForDataNames(parameterName, nIndex);
                if (bRetStatus)
                {
                    switch (nIndex)
                    {
                        case 0: //GetXAxisDataNameParameterTag()
                            this.dataDisplayXDataNames.Add(dataName);
                            return;

                        case 1: // GetYAxisDataNameParameterTag()
                            this.dataDisplayYDataNames.Add(dataName);
                            return;

                        case 2:
                            this.dataDisplayListDataNames.Add(dataName);
                            return;

                        case 3:
                            this.dataDisplayScalarDataNames.Add(dataName);
                            return;

                        default:
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Compares with CompareTo, which is culture-sensitive, against the tag for the given
        /// category: index 0 is the X axis, 1 the Y axis, 2 the list display and 3 the scalar
        /// display.
        /// </summary>
        private bool IsIndexForDataNames(string parameterName, int nIndex)
        {
            bool bRet = false;
            string strCompName = string.Empty;
            switch (nIndex)
            {
                case 0:
                    strCompName = CSVDataExportTraits.GetXAxisDataNameParameterTag();
                    break;

                case 1:
                    strCompName = CSVDataExportTraits.GetYAxisDataNameParameterTag();
                    break;

                case 2:
                    strCompName = CSVDataExportTraits.GetListDisplayDataNameParameterTag();
                    break;

                case 3:
                    strCompName = CSVDataExportTraits.GetScalarDisplayDataNameParameterTag();
                    break;
            }

            if (strCompName.CompareTo(parameterName) == 0)
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Appends names in a fixed order, each category only when its display option is on: X axis
        /// and then Y axis names for the XY graph, then list display names, then scalar display
        /// names, then every function data name. Repeats are kept here;
        /// WriteFormattedMeasurementData removes them later. Example: X holds Vg, Y holds Id, and
        /// the list holds Id and Ig, with all options on: the order is Vg, Id, Id, Ig.
        /// </summary>
        private void SortDataNames()
        {
            // The X and Y names share one option, so neither appears without the other.
            if (exportOptions.DataValueXYGraph)
            {
                int nLen = this.dataDisplayXDataNames.Count;
                for (int i = 0; i < nLen; i++)
                {
                    orderedDataNames.Add(this.dataDisplayXDataNames[i]);
                }

                nLen = this.dataDisplayYDataNames.Count;
                for (int i = 0; i < nLen; i++)
                {
                    orderedDataNames.Add(this.dataDisplayYDataNames[i]);
                }
            }

            if (exportOptions.DataValueListDisplay)
            {
                int nLen = this.dataDisplayListDataNames.Count;
                for (int i = 0; i < nLen; i++)
                {
                    orderedDataNames.Add(this.dataDisplayListDataNames[i]);
                }
            }

            if (exportOptions.DataValueParameterDisplay)
            {
                int nLen = this.dataDisplayScalarDataNames.Count;
                for (int i = 0; i < nLen; i++)
                {
                    orderedDataNames.Add(this.dataDisplayScalarDataNames[i]);
                }
            }

            // Function data names are always appended; none unless a caller set FunctionDataNames.
            int nNames = this.functionDataNames.Count;
            for (int i = 0; i < nNames; i++)
            {
                orderedDataNames.Add(this.functionDataNames[i]);
            }
        }

        /// <summary>
        /// Returns the first vector whose name equals dataName under the culture-sensitive
        /// CompareTo, or null when none matches.
        /// </summary>
        private DataVector GetDataVectorByName(DataVectorReadOnlyCollection dataVectors, string dataName)
        {
            int nCount = dataVectors.Count;
            DataVector retDataVector = null;
            for (int i = 0; i < nCount; i++)
            {
                retDataVector = dataVectors[i];
                string strName = retDataVector.Name;
                if (strName.CompareTo(dataName) == 0)
                {
                    break;
                }
                // Cleared on each miss, so a loop that ends without a match returns null rather
                // than the last vector checked.
                retDataVector = null;
            }
            return retDataVector;
        }

        /// <summary>
        /// Static: returns the delimiter chosen by the most recent export on any instance.
        /// </summary>
        public static string GetDelimiter()
        {
            return delimiter;
        }
        /// <summary>
        /// Returns the side file name when bRedirect is true and the main file path otherwise. Each
        /// stays empty until the matching file has been named on this instance. The side file name
        /// is kept once set, so it is still returned after a later export that did not use the side
        /// file.
        /// </summary>
        public string GetFilesForIndexing(bool bRedirect)
        {
            string filenames = string.Empty;
            if (bRedirect)
            {
                filenames = this.redirectionFileName;
            }
            else
            {
                filenames = this.strIndexingFileName;
            }
            return filenames;
        }
    }
}
