/*
 * Defines the language choice and the serializable types that carry compile diagnostics out of a
 * build, including back from another AppDomain.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.JScript.Vsa;

namespace mash
{
    /// <summary>
    /// Auto takes the language from the file's extension.
    /// </summary>
    public enum CodeTypes : byte
    {
        Auto,
        CSharp,
        JScript,
        VisualBasic
    }

    [Serializable]
    public class CodeError
    {
        public string fileName = "";
        public int line;
        public int column;
        public string message = "";
        public string no = "";
        public bool isWarning;

        public override string ToString()
        {
            return (isWarning ? "警告" : "エラー")
                 + " "
                 + no
                 + ": "
                 + message
                 + (fileName != ""
                   ? " (at " + Path.GetFileName(fileName) + ":" + this.line + ")"
                   : "");
        }
    }

    [Serializable]
    public class CodeErrorCollection
    {
        public List<CodeError> items = new List<CodeError>();

        /// <summary>
        /// Each error is followed by a newline, so the text ends with one, and an empty list gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            string str = "";

            foreach(CodeError error in this.items) {
                str += error + "\n";
            }

            return str;
        }
    }

    [Serializable]
    public class CodeException : Exception
    {
        public CodeErrorCollection errors;

        public CodeException(CodeErrorCollection errors)
        {
            this.errors = errors;
        }

        /// <summary>
        /// The serialization constructor and GetObjectData must use the same "errors" key, or the
        /// list is lost when the exception is serialized.
        /// </summary>
        protected CodeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            this.errors = (CodeErrorCollection) info.GetValue("errors", typeof(CodeErrorCollection));
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            info.AddValue("errors", this.errors, typeof(CodeErrorCollection));
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Returns only the list's text, without message or stack trace; string.Concat on a null
        /// collection gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(this.errors);
        }
    }
}
