// Stand-in for the host measurement program's export errors, thrown by CSVDataExportException's
// constructors. None is a SystemException, so the exporter's callers get them as they are.
namespace Agilent.B1500.Nls
{
    using System;

    public class NlsException : Exception { }
}

namespace Agilent.B1500.Test.Products.ServiceInterface
{
    using System;
    using System.Runtime.Serialization;
    using Agilent.B1500.Nls;

    public class InvalidAutoExportPathException : Exception
    {
        public InvalidAutoExportPathException(string path)
            : base("Invalid export path: " + path) { }
    }

    public class AutoExportFailureException : Exception
    {
        public AutoExportFailureException(NlsException inner)
            : base("Export failed: " + inner.Message, inner) { }

        public AutoExportFailureException(SystemException inner)
            : base("Export failed: " + inner.Message, inner) { }

#pragma warning disable SYSLIB0051 // the host keeps the serialization constructor
        public AutoExportFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
#pragma warning restore SYSLIB0051
    }

    public class AutoExportFileCreationException : Exception
    {
        public AutoExportFileCreationException(string path, SystemException inner)
            : base("Cannot create export file " + path + ": " + inner.Message, inner) { }
    }
}
