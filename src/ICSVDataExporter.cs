using System;
using System.Collections.Generic;

namespace Agilent.B1500.Transport.CSVExport
{
    /// <summary>
    /// Exception class for CSV Export feature
    /// </summary>
    [Serializable]
    public class CSVDataExportException : Exception
    {
        /// <summary>
        /// Default constructor of CSVDataExportException
        /// </summary>
        public CSVDataExportException()
        {
            

        }

        /// <summary>
        /// Constructor taking the path name as input.
        /// </summary>
        /// <param name="path">path name invalid</param>
        public CSVDataExportException(String path)
        {
            // This constructor never returns: it always throws InvalidAutoExportPathException, so
            // callers get the instrument's export error rather than a CSVDataExportException
            // instance.
            throw new Agilent.B1500.Test.Products.ServiceInterface.InvalidAutoExportPathException(path);

        }

        /// <summary>
        /// Constructor taking the NLS error exception as a parameter
        /// </summary>
        /// <param name="inner">inner exception thrown on failure</param>
        public CSVDataExportException(Agilent.B1500.Nls.NlsException inner)
        {
            // Always throws AutoExportFailureException wrapping the NLS error; a "new
            // CSVDataExportException(inner)" expression never completes.
            throw new Agilent.B1500.Test.Products.ServiceInterface.AutoExportFailureException(inner);
        }

        /// <summary>
        /// Constructor taking failure in file open and the path name as input.
        /// </summary>
        /// <param name="path">path name invalid</param>
        /// <param name="inner">inner exception thrown on failure of constructor</param>
        public CSVDataExportException(String path, System.SystemException inner)
        {

            // Always throws AutoExportFileCreationException carrying both the path and the system
            // error raised while creating or opening the file.
            throw new Agilent.B1500.Test.Products.ServiceInterface.AutoExportFileCreationException(path, inner);

        }

        /// <summary>
        /// Constructor taking the System exception
        /// </summary>
        /// <param name="inner"></param>
        public CSVDataExportException(System.SystemException inner)
        {
            // Always throws AutoExportFailureException wrapping the system error.
            throw new Agilent.B1500.Test.Products.ServiceInterface.AutoExportFailureException(inner);
        }

        /// <summary>
        /// Parameterised constructor, used for serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public CSVDataExportException(System.Runtime.Serialization.SerializationInfo info,
                                    System.Runtime.Serialization.StreamingContext context)
        {
            // Deserializing this type always throws AutoExportFailureException built from the same
            // serialization data, so no CSVDataExportException object comes out of
            // deserialization.
            throw new Agilent.B1500.Test.Products.ServiceInterface.AutoExportFailureException(info, context);
        }


    }

    /// <summary>
    /// Contains all tags used to TAG the data exported in CSV file
    /// </summary>
    public class CSVDataExportTraits
    {
        /// <summary>
        /// Returns all the available identification tags (Setup title, classic test name, device id etc.,)
        /// </summary>
        /// <returns>returns all the string tags as arrays, the available identification tags</returns>
        public static string[] GetAllIdentificationSectionTagNames(bool bCompatibilityMode)
        {
            string[] allIdentificationTags;
            // The older layout has no identification tags, so it gets one empty entry instead of
            // an empty array; callers that index element 0 still find a value.
            if (bCompatibilityMode)
            {
                allIdentificationTags = new string[1];
                allIdentificationTags[0] = string.Empty;
            }
            else
            {
                // The order of these ten tags is the order of the identification section in the
                // current layout.
                allIdentificationTags = new string[10] {"Setup title",
                                                            "Classic test name",
                                                            "Application test name",
                                                            "Test date",
                                                            "Test time",
                                                            "Device ID",
                                                            "Count",
                                                            "Flags",
                                                            "Remarks",
                                                            "Parameters"
                                                            };
            }

            return allIdentificationTags;
        }

        /// <summary>
        /// Returns the actual tag name used for dut parameter sections, used for differentiating between the CSV format versions
        /// </summary>
        /// <returns></returns>
        public static string GetDUTParameterTagName(bool bCompatibilityMode)
        {
            string dutStartTag = string.Empty;

            // The older layout writes section tags without the space, for example "DUTParameter";
            // the current layout writes "DUT Parameter". A file is read back by matching these
            // exact strings, so changing either spelling breaks reading files in that layout.
            if (bCompatibilityMode)
            {
                //Backward
                dutStartTag = "DUTParameter";
            }
            else
            {
                //forward
                dutStartTag = "DUT Parameter";
            }

            return dutStartTag;

        }

        /// <summary>
        /// Returns the actual tag name used for test parameter sections, used for differentiating between the CSV format versions
        /// </summary>
        /// <returns></returns>
        public static string GetTestParameterTagName(bool bCompatibilityMode)
        {
            string testStartTag = string.Empty;

            // Same rule as the DUT tag: no space in the older layout, a space in the current one.
            if (bCompatibilityMode)
            {
                //Backward
                testStartTag = "TestParameter";
            }
            else
            {
                //forward
                testStartTag = "Test Parameter";
            }

            return testStartTag;

        }

        /// <summary>
        /// Returns the actual tag name used for analysis parameter sections, used for differentiating between the CSV format versions
        /// </summary>
        /// <returns></returns>
        public static string GetAnalysisParameterTagName(bool bCompatibilityMode)
        {
            string analysisStartTag = string.Empty;

            // Same rule: "AnalysisSetup" in the older layout, "Analysis Setup" in the current one.
            if (bCompatibilityMode)
            {
                //Backward
                analysisStartTag = "AnalysisSetup";
            }
            else
            {
                //forward
                analysisStartTag = "Analysis Setup";
            }

            return analysisStartTag;

        }

        /// <summary>
        /// Returns the tag for Dimension 1 start (Vector sweep for example)
        /// </summary>
        /// <returns></returns>
        public static string GetDimension1TagName()
        {
            // The dimension tags take no layout flag and are the same in both layouts.
            return "Dimension1";

        }

        /// <summary>
        /// Returns the tag for Dimension 2 start (Vector sweep for example)
        /// </summary>
        /// <returns></returns>
        public static string GetDimension2TagName()
        {
            return "Dimension2";

        }

        /// <summary>
        /// Returns the actual tag name used for data names in measurement data section, used for differentiating between the CSV format versions
        /// </summary>
        /// <returns></returns>
        public static string GetDataNamesTagName(bool bCompatibilityMode)
        {
            string dataTag = string.Empty;

            // The data name, unit and value tags follow the same rule: no space in the older
            // layout, a space in the current one.
            if (bCompatibilityMode)
            {
                //Backward
                dataTag = "DataName";
            }
            else
            {
                //forward
                dataTag = "Data Name";
            }
            return dataTag;
        }

        /// <summary>
        /// Returns the actual tag name used for Data Unit section, used for differentiating between the CSV format versions
        /// </summary>
        /// <returns></returns>
        public static string GetDataUnitTagName(bool bCompatibilityMode)
        {
            string dataTag = string.Empty;

            if (bCompatibilityMode)
            {
                //Backward
                dataTag = "DataUnit";
            }
            else
            {
                //forward
                dataTag = "Data Unit";
            }
            return dataTag;
        }

        /// <summary>
        /// Returns the actual tag name used for Data Value section, used for differentiating between the CSV format versions
        /// </summary>
        /// <returns></returns>
        public static string GetDataValueTagName(bool bCompatibilityMode)
        {
            string dataTag = string.Empty;

            if (bCompatibilityMode)
            {
                //Backward
                dataTag = "DataValue";
            }
            else
            {
                //forward
                dataTag = "Data Value";
            }
            return dataTag;
        }

        /// <summary>
        /// parameter tag for the x axis custom name of the vector
        /// </summary>
        /// <returns></returns>
        public static string GetXAxisDataNameParameterTag()
        {
            // This is a parameter key used to look up the custom name of the X axis. It is not a
            // section tag, so it does not change with the layout.
            return "Analysis.Setup.Vector.Graph.XAxis.Name";
        }

        /// <summary>
        /// parameter tag for the y axis custom name of the vector
        /// </summary>
        /// <returns></returns>
        public static string GetYAxisDataNameParameterTag()
        {
            return "Analysis.Setup.Vector.Graph.YAxis.Name";
        }

        /// <summary>
        /// parameter tag for the Display Datum1 (List Display) custom name of the vector
        /// </summary>
        /// <returns></returns>
        public static string GetListDisplayDataNameParameterTag()
        {
            return "Analysis.Setup.Vector.List.Datum.Name";
        }

        /// <summary>
        /// parameter tag for the Scalar Display Datum1 (List Display) custom name of the vector
        /// </summary>
        /// <returns></returns>
        public static string GetScalarDisplayDataNameParameterTag()
        {
            // This is the scalar list key, kept apart from the vector list key above.
            return "Analysis.Setup.Scalar.Datum.Name";
        }
    }

    /// <summary>
    /// Contains the information about the parameter and its values
    /// </summary>
    public class ParameterInfo
    {
        private string paramName;
        private System.Collections.ArrayList paramValues;
        private string strFormattedValue;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ParameterInfo()
        {
            paramValues = new System.Collections.ArrayList();
            paramName = string.Empty;
            strFormattedValue = string.Empty;
        }

        /// <summary>
        /// Set or returns the name of the parameter information
        /// </summary>
        public string Name
        {
            set
            {
                paramName = value;
            }
            get
            {
                return paramName;
            }
        }

        /// <summary>
        /// Set or returns the parameter value, value is added to an array of string
        /// </summary>
        public string Value
        {
            set
            {
                // Setting does not replace: every assignment appends another value, so the setter
                // must be called once per value in output order.
                paramValues.Add(value);
            }
            get
            {
                // Each read rebuilds the whole line from every value added so far and caches it in
                // strFormattedValue; reading after further sets gives a longer line.
                strFormattedValue = GetformattedValue();

                return strFormattedValue;
            }
        }

        /// <summary>
        /// gets the formatted value
        /// </summary>
        /// <returns></returns>
        private string GetformattedValue()
        {
            string stringValue = string.Empty;
            int paramValuesNums = paramValues.Count;
            // The delimiter comes from CSVDataExporter on every call, so the line always matches
            // that exporter's current delimiter.
            string csvDelimiter = CSVDataExporter.GetDelimiter();
            int lastElementIndex = paramValuesNums - 1;

            // With no values the result stays empty, so a parameter without values produces no
            // name column at all rather than a lone name.
            if (paramValuesNums >= 1)
            {
                stringValue = paramName + csvDelimiter; //name+delimiter
            }

            for (int i = 0; i < paramValuesNums; i++)
            {
                // The delimiter goes between values only, never after the last one. For example,
                // name "Vd" with values "0.1" and "0.2" and delimiter "," gives "Vd,0.1,0.2".
                if (i == lastElementIndex)
                {
                    //last element adding just the value
                    stringValue += (string)paramValues[i];
                }
                else
                {
                    stringValue += (string)paramValues[i] + csvDelimiter;
                }
            }

            return stringValue;
        }

    }

    /// <summary>
    /// Interface for deriving all the export classes like text export class, csv export class  etc.,
    /// </summary>
    public interface ICSVDataExporter
    {
        /// <summary>
        /// set or get the measurement data package information which holds the measured data information
        /// </summary>
        MeasurementData DataPackage
        {
            set;
            get;
        }

        /// <summary>
        /// set or get the test setup information like test parameters , dut parameter etc., are the part of this information
        /// </summary>
        TestSetup SetupPackage
        {
            set;
            get;

        }

        /// <summary>
        /// set or get the file name which has to be used to dump the exported information
        /// </summary>
        String FileName
        {
            set;
            get;
        }

        /// <summary>
        /// set or get the export settings
        /// </summary>
        Agilent.B1500.Transport.CSVExport.ServiceInterface.ICSVDataExportSettings ExportSettings
        {
            set;
            get;
        }

        /// <summary>
        /// This method will dump the data into csv file
        /// FileName, Measurement data package and all other information has to be passed before calling this
        /// 
        /// </summary>
        bool ExporttoCSV(Boolean bAppendMode);

    }
}
