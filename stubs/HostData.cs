// Stand-in for the host measurement program's data types: the measurement, its setup and their
// parameters, as the host hands them to the exporter. Plain data holders, filled by the caller.
namespace Agilent.B1500.Transport
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class Parameter
    {
        private readonly object value;

        public Parameter(string name, object value)
        {
            Name = name;
            this.value = value;
        }

        public string Name { get; }

        public object GetValue()
        {
            return value;
        }
    }

    public class ParameterReadOnlyCollection : ReadOnlyCollection<Parameter>
    {
        public ParameterReadOnlyCollection(IList<Parameter> list) : base(list) { }
    }

    public class Data
    {
        public double Value { get; set; }
    }

    public class DataReadOnlyCollection : ReadOnlyCollection<Data>
    {
        public DataReadOnlyCollection(IList<Data> list) : base(list) { }
    }

    public class DataVector
    {
        public string Name { get; set; } = string.Empty;
        public string PhysicalUnit { get; set; } = string.Empty;
        public int Dimension1 { get; set; }
        public int Dimension2 { get; set; }
        public DataReadOnlyCollection Data { get; set; }
    }

    public class DataVectorReadOnlyCollection : ReadOnlyCollection<DataVector>
    {
        public DataVectorReadOnlyCollection(IList<DataVector> list) : base(list) { }
    }

    public class DataVectorCollection : Collection<DataVector> { }

    public class MetaData
    {
        public ParameterReadOnlyCollection Parameters { get; set; }
    }

    public class AnalysisSetup
    {
        public ParameterReadOnlyCollection Parameters { get; set; }
    }

    public class MeasurementData
    {
        public DataVectorReadOnlyCollection DataVectors { get; set; }
        public MetaData MetaData { get; set; }
        public AnalysisSetup AnalysisSetup { get; set; }
    }

    public class PrimitiveTestSetup
    {
        public string Name { get; set; } = string.Empty;
        public ParameterReadOnlyCollection TestParameters { get; set; }
    }

    public class ApplicationTestSetup
    {
        public string Name { get; set; } = string.Empty;
        public ParameterReadOnlyCollection TestParameters { get; set; }
        public ParameterReadOnlyCollection DutParameters { get; set; }
    }

    public class TestSetup
    {
        private readonly object setup;

        /// <param name="setup">a PrimitiveTestSetup or an ApplicationTestSetup</param>
        public TestSetup(string title, object setup)
        {
            Title = title;
            this.setup = setup;
        }

        public string Title { get; }

        public object GetSetup()
        {
            return setup;
        }
    }
}
