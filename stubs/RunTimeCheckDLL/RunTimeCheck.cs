using System;

// A stand-in for RunTimeCheckDLL, an outside DLL that KeyMatrix uses and that can't be had here.
// It holds only the names KeyMatrix calls, with values written from those names: the error
// messages it throws, the row break and empty text of its matrix display, and the number format
// of that display.

namespace RunTimeCheckDLL
{
    /// <summary>
    /// Error messages for the checks of matrix arguments.
    /// </summary>
    internal static class RTCERR
    {
        public const string err_invalid_matrix = "Invalid matrix.";
        public const string err_invalid_parameter = "Invalid parameter.";
        public const string err_invalid_option = "Invalid option.";
        public const string err_empty = "The matrix is empty.";
        public const string err_negative_shouldnt = "The index shouldn't be negative.";
        public const string err_index_out_of_range = "The index is out of range.";
        public const string err_unmatched_length = "The lengths are unmatched.";
        public const string err_length_not_matched = "The length is not matched.";
        public const string err_row_col_size_has_to_be_equal = "The row and column sizes have to be equal.";
        public const string err_cannot_calc_det_0 = "Cannot calculate: the determinant is 0.";
        public const string err_i_j_should_be_same = "The sizes i and j should be the same.";
    }

    /// <summary>
    /// Texts of the matrix display: the break after each row and the text for no matrix.
    /// </summary>
    internal static class RTCMSG
    {
        public static readonly string BreakStr = Environment.NewLine;
        public const string EmptyStr = "";
    }

    /// <summary>
    /// Number formats of the matrix display.
    /// </summary>
    internal static class RTCNUMBER
    {
        /// <summary>
        /// At least one digit before the dot and up to 9 digits after it, e.g. 1.5 or 0.333333333.
        /// </summary>
        public const string AsteriskWith9AfterDot = "0.#########";
    }
}
