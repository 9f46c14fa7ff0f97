/*
 * Declares the library's exception types, each an empty subclass of Exception. None adds a
 * constructor or member, so each is thrown with the default Exception message. They all derive
 * straight from Exception rather than from a shared base, so one catch clause for all of them has
 * to catch Exception itself.
 */
using System;

// The library's own exceptions: each one names its error by its type alone and carries no message
// of its own; callers that need details put them into Data.

namespace SyleNor
{
    public class DataStoreException : Exception
    {
    }

    public class TableOperationException : Exception
    {
    }

    public class MetaDataMismatchException : Exception
    {
    }

    public class OverlappingColumnException : Exception
    {
    }

    public class DimensionMismatchException : Exception
    {
    }

    public class EmptyMatrixException : Exception
    {
    }

    public class MissingElementException : Exception
    {
    }

    public class DuplicateElementException : Exception
    {
    }

    public class HierarchyStructureException : Exception
    {
    }

    public class InvalidRecordException : Exception
    {
    }

    public class ConsistencyException : Exception
    {
    }

    public class EmptyKeyException : Exception
    {
    }
}

namespace ArgumentErrors
{
    /// <summary>
    /// This type and each type below it sits in its own namespace outside SyleNor. Code that throws
    /// or catches one needs a using directive for that namespace or the fully qualified name.
    /// </summary>
    public class EmptyVectorException : Exception
    {
    }
}

namespace NullErrors
{
    public class NullArgumentException : Exception
    {
    }
}

namespace RangeErrors2
{
    public class IndexRangeException : Exception
    {
    }
}

namespace EmptyErrors
{
    public class EmptyTableException : Exception
    {
    }
}

namespace RangeErrors
{
    public class NonPositiveSizeException : Exception
    {
    }
}

namespace DimensionErrors
{
    public class ColumnCountException : Exception
    {
    }
}

namespace DuplicateErrors
{
    public class DuplicateNameException : Exception
    {
    }
}

namespace FieldErrors
{
    public class InvalidLayoutException : Exception
    {
    }
}

namespace KeyErrorTypes
{
    public class MissingKeyException : Exception
    {
    }
}

namespace FormatErrorTypes
{
    public class InvalidFormatException : Exception
    {
    }
}

namespace TypeErrors
{
    public class ColumnTypeMismatchException : Exception
    {
    }
}

namespace TableErrors
{
    public class LoadFailedException : Exception
    {
    }
}

namespace Collections2
{
    public class ColumnNotFoundException : Exception
    {
    }
}
