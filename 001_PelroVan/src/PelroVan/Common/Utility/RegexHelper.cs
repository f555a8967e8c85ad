using System;
using System.Text.RegularExpressions;

namespace Pelrovan.Common.Utility
{
    public static class RegexHelper
    {
        #region Public Static Methods
        /// <summary>
        /// Replace characters in a string which are not allowed in folder names with given replacement string.
        /// </summary>
        /// <param name="inputString">The string that contains illegal folder literals.</param>
        /// <param name="replacement">The literal to replace all the illegal characters. 
        /// Can be string.Empty if want to just remove illegal chars.</param>
        public static string ReplaceIllegalFolderLiterals( string inputString,
                                                           string replacement  )
        {
            if ( string.IsNullOrEmpty( inputString ) )
            {
                return inputString;
            }

            const string pattern = @"[\\/:*?<>|\""]";

            return Regex.Replace( inputString, 
                                  pattern, 
                                  replacement );
        }
        #endregion Public Static Methods
    }
}
