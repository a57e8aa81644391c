// Stand-in for the reporting engine: the exceptions the engine throws.
namespace evrilix.Reporting
{
    /// <summary>
    /// Base of every engine exception.
    /// </summary>
    public class ListLabelException : Exception
    {
        public ListLabelException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// An exception that carries an engine return code.
    /// </summary>
    public class LLException : ListLabelException
    {
        public LLException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }

        /// <summary>
        /// Returns the code when it is not an error, else throws the exception that belongs to it.
        /// </summary>
        public static int CheckReturn(int returnValue)
        {
            if (returnValue >= 0)
            {
                return returnValue;
            }
            switch (returnValue)
            {
                case LL_User_Aborted_Exception.Code:
                    throw new LL_User_Aborted_Exception();
                case LL_Parameter_Exception.Code:
                    throw new LL_Parameter_Exception("Invalid parameter.");
                case LL_NoData_Exception.Code:
                    throw new LL_NoData_Exception("No data.");
                case LL_Expression_Exception.Code:
                    throw new LL_Expression_Exception("Error in expression.");
                case LL_UnknownProperty_Exception.Code:
                    throw new LL_UnknownProperty_Exception("Unknown property.");
                case LL_InvalidOperation_Exception.Code:
                    throw new LL_InvalidOperation_Exception("Invalid operation.");
                case LL_LicenseViolation_Exception.Code:
                    throw new LL_LicenseViolation_Exception("The current license does not allow this action.");
                default:
                    throw new LLException("Error " + returnValue + ".", returnValue);
            }
        }
    }

    public class LL_User_Aborted_Exception : LLException
    {
        internal const int Code = -99;

        public LL_User_Aborted_Exception()
            : base("The job was aborted.", Code)
        {
        }
    }

    public class LL_Parameter_Exception : LLException
    {
        internal const int Code = -18;

        public LL_Parameter_Exception(string message)
            : base(message, Code)
        {
        }
    }

    public class LL_NoData_Exception : LLException
    {
        internal const int Code = -24;

        public LL_NoData_Exception(string message)
            : base(message, Code)
        {
        }
    }

    public class LL_Expression_Exception : LLException
    {
        internal const int Code = -23;

        public LL_Expression_Exception(string message)
            : base(message, Code)
        {
        }
    }

    public class LL_UnknownProperty_Exception : LLException
    {
        internal const int Code = -32;

        public LL_UnknownProperty_Exception(string message)
            : base(message, Code)
        {
        }
    }

    public class LL_InvalidOperation_Exception : LLException
    {
        internal const int Code = -33;

        public LL_InvalidOperation_Exception(string message)
            : base(message, Code)
        {
        }
    }

    public class LL_LicenseViolation_Exception : LLException
    {
        internal const int Code = -105;

        public LL_LicenseViolation_Exception(string message)
            : base(message, Code)
        {
        }
    }
}
