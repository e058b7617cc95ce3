/*
 * Serializable record of a method call to make: its name, target environment, arguments and
 * expected output type name, with an empty constructor as well.
 */
using System;

namespace TELVIRIX.CommonLib.Models
{
    [Serializable]
    public class MethodInvokeModel
    {
        public string MethodName { get; set; }
        public TELVIRIXEnvironment TELVIRIXTargetEnvironment { get; set; }
        public object[] Args { get; set; }
        public string OutputTypeName { get; set; }

        public MethodInvokeModel() { }
        /// <summary>
        /// Calling this with no trailing arguments stores an empty array, not null.
        /// </summary>
        public MethodInvokeModel(string methodName, TELVIRIXEnvironment telvirixTargetEnvironment, string outputTypeName, params object[] args)
        {
            MethodName = methodName;
            TELVIRIXTargetEnvironment = telvirixTargetEnvironment;
            Args = args;
            OutputTypeName = outputTypeName;
        }
    }
}
